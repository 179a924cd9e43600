/*
 * Declares shared enumerations for chat message kinds, post entry kinds, tracked window states,
 * UTM fields, video conversion quality and window kinds. No member is given an explicit value, so
 * each enum numbers its members from zero in declaration order.
 */
namespace Calrorio
{
    public enum ChatMessageType
    {
        Text,
        VeamLink,
        EmailLink,
        System,
        VideoCall,
        CallRequest
    }

    public enum PostEntryType
    {
        LogEntry,
        NoChannelAssociation,
        ErrorEntry,
        DelayedPostEntry,
        RemovedPostEntry,
        SuccessfulPostEntry
    }

    public enum TrackedWindowState
    {
        Normal,
        Maximized,
        Minimized,
        Hidden,
        Closed
    }

    public enum UtmField
    {
        Source,
        Medium,
        Campaign,
        Content,
        Destination
    }

    public enum VideoConversionQuality
    {
        Low,
        Medium,
        High,
        Original
    }

    /// <summary>
    /// Unknown is 0, so an unset WindowType reads as Unknown, and inserting a member shifts every
    /// later value.
    /// </summary>
    public enum WindowType
    {
        Unknown,
        MainWindow,
        SlidingFrameWindow,
        EmailWindow,
        BrowserWindow,
        MessageWindow,
        Other
    }
}
