/*
 * Declares one routed command for each share toolbar action, with the same text and name, so a
 * handler can pick the action from RoutedUICommand.Name alone. ShareToolbarOverlay accepts every
 * one of them, because its CanExecute always says yes. Its ExecuteCommand switches on the name:
 * most names close the options menu and raise OverlayEvent unchanged, and a few have a case of
 * their own.
 */
using System.Windows.Input;

namespace EllaFen
{
    /// <summary>
    /// The share toolbar's commands. A command's Name is the action the toolbar passes on to its
    /// host (ShareToolbarOverlay.CommandExecuted); "options" is lower case because the toolbar
    /// opens its options menu on that name.
    /// </summary>
    public static class ShareCommands
    {
        /// <summary>
        /// Executing this one opens the options menu instead of closing it, and "options" is still
        /// raised to the host afterwards.
        /// </summary>
        public static readonly RoutedUICommand Options = new RoutedUICommand("Options", "options", typeof(ShareCommands));
        /// <summary>
        /// Preview and the commands below it that have no case of their own take the default path:
        /// the options menu closes and OverlayEvent receives the name exactly as written here, so
        /// renaming one changes what the host receives.
        /// </summary>
        public static readonly RoutedUICommand Preview = new RoutedUICommand("Preview", "Preview", typeof(ShareCommands));
        public static readonly RoutedUICommand Followup = new RoutedUICommand("Followup", "Followup", typeof(ShareCommands));
        public static readonly RoutedUICommand Share = new RoutedUICommand("Share", "Share", typeof(ShareCommands));
        public static readonly RoutedUICommand Reply = new RoutedUICommand("Reply", "Reply", typeof(ShareCommands));
        public static readonly RoutedUICommand Cache = new RoutedUICommand("Cache", "Cache", typeof(ShareCommands));
        public static readonly RoutedUICommand Folder = new RoutedUICommand("Folder", "Folder", typeof(ShareCommands));
        public static readonly RoutedUICommand Info = new RoutedUICommand("Info", "Info", typeof(ShareCommands));
        public static readonly RoutedUICommand Archive = new RoutedUICommand("Archive", "Archive", typeof(ShareCommands));
        public static readonly RoutedUICommand Remove = new RoutedUICommand("Remove", "Remove", typeof(ShareCommands));
        public static readonly RoutedUICommand Dismiss = new RoutedUICommand("Dismiss", "Dismiss", typeof(ShareCommands));
        public static readonly RoutedUICommand Viewed = new RoutedUICommand("Viewed", "Viewed", typeof(ShareCommands));
        public static readonly RoutedUICommand Pin = new RoutedUICommand("Pin", "Pin", typeof(ShareCommands));
        public static readonly RoutedUICommand Rate = new RoutedUICommand("Rate", "Rate", typeof(ShareCommands));
        public static readonly RoutedUICommand Restore = new RoutedUICommand("Restore", "Restore", typeof(ShareCommands));
        public static readonly RoutedUICommand Log = new RoutedUICommand("Log", "Log", typeof(ShareCommands));
        public static readonly RoutedUICommand Stat = new RoutedUICommand("Stat", "Stat", typeof(ShareCommands));
        public static readonly RoutedUICommand Queue = new RoutedUICommand("Queue", "Queue", typeof(ShareCommands));
        public static readonly RoutedUICommand Play = new RoutedUICommand("Play", "Play", typeof(ShareCommands));
        public static readonly RoutedUICommand Attach = new RoutedUICommand("Attach", "Attach", typeof(ShareCommands));
        public static readonly RoutedUICommand ViewOnline = new RoutedUICommand("ViewOnline", "ViewOnline", typeof(ShareCommands));
        public static readonly RoutedUICommand PlayAll = new RoutedUICommand("PlayAll", "PlayAll", typeof(ShareCommands));
        public static readonly RoutedUICommand ChannelInfo = new RoutedUICommand("ChannelInfo", "ChannelInfo", typeof(ShareCommands));
        public static readonly RoutedUICommand Publish = new RoutedUICommand("Publish", "Publish", typeof(ShareCommands));
        public static readonly RoutedUICommand Moderate = new RoutedUICommand("Moderate", "Moderate", typeof(ShareCommands));
        public static readonly RoutedUICommand Unsubscribe = new RoutedUICommand("Unsubscribe", "Unsubscribe", typeof(ShareCommands));
        public static readonly RoutedUICommand MoveUp = new RoutedUICommand("MoveUp", "MoveUp", typeof(ShareCommands));
        public static readonly RoutedUICommand MoveDown = new RoutedUICommand("MoveDown", "MoveDown", typeof(ShareCommands));
        /// <summary>
        /// The toolbar's restore mode hides the control with the Uid CastButton, and the command
        /// itself has no special handling.
        /// </summary>
        public static readonly RoutedUICommand Cast = new RoutedUICommand("Cast", "Cast", typeof(ShareCommands));
        /// <summary>
        /// Barcode has its own case in ExecuteCommand, but it does the same as the default: it
        /// hides the menu, then passes the name on.
        /// </summary>
        public static readonly RoutedUICommand Barcode = new RoutedUICommand("Barcode", "Barcode", typeof(ShareCommands));
        /// <summary>
        /// This is the only command whose own name never reaches the host: ExecuteCommand raises
        /// ConfirmRemoveFromChannel instead and returns.
        /// </summary>
        public static readonly RoutedUICommand RemoveFromChannel = new RoutedUICommand("RemoveFromChannel", "RemoveFromChannel", typeof(ShareCommands));
        public static readonly RoutedUICommand CopyLink = new RoutedUICommand("CopyLink", "CopyLink", typeof(ShareCommands));
        public static readonly RoutedUICommand Download = new RoutedUICommand("Download", "Download", typeof(ShareCommands));
        /// <summary>
        /// Download, CopyLink and Properties are never touched by the toolbar's Mode setter, which
        /// hides and shows only controls looked up by other Uids.
        /// </summary>
        public static readonly RoutedUICommand Properties = new RoutedUICommand("Properties", "Properties", typeof(ShareCommands));
    }
}
