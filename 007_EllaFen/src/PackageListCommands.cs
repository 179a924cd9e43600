/*
 * Defines two fixed sets of WPF routed commands that views can bind to through static properties:
 * one for package list actions and one for attachment items. Each static constructor builds every
 * command of its class once, before that class is first used. Each command gets the same string
 * for its display text and its name, and its own class as owner. The properties have private
 * setters, so outside code cannot replace the instances that command bindings and command sources
 * compare against.
 */
using System.Windows.Input;

namespace EllaFen
{
    public class PackageListCommands
    {
        /// <summary>
        /// This runs once, on first access to any member of the class. Every property is assigned
        /// here, so no property reads as null.
        /// </summary>
        static PackageListCommands()
        {
            // The first argument is the display text and the second is the command name. Both are
            // the same word, so a menu item that takes its header from the command shows the raw
            // name, such as "OpenThread".
            Stats = new RoutedUICommand("Stats", "Stats", typeof(PackageListCommands));
            Log = new RoutedUICommand("Log", "Log", typeof(PackageListCommands));
            OpenThread = new RoutedUICommand("OpenThread", "OpenThread", typeof(PackageListCommands));
            Respond = new RoutedUICommand("Respond", "Respond", typeof(PackageListCommands));
            Forward = new RoutedUICommand("Forward", "Forward", typeof(PackageListCommands));
            Open = new RoutedUICommand("Open", "Open", typeof(PackageListCommands));
            MarkNew = new RoutedUICommand("MarkNew", "MarkNew", typeof(PackageListCommands));
            MarkRead = new RoutedUICommand("MarkRead", "MarkRead", typeof(PackageListCommands));
            FollowUp = new RoutedUICommand("FollowUp", "FollowUp", typeof(PackageListCommands));
            ClearFollowUp = new RoutedUICommand("ClearFollowUp", "ClearFollowUp", typeof(PackageListCommands));
            Archive = new RoutedUICommand("Archive", "Archive", typeof(PackageListCommands));
            Dismiss = new RoutedUICommand("Dismiss", "Dismiss", typeof(PackageListCommands));
            Folder = new RoutedUICommand("Folder", "Folder", typeof(PackageListCommands));
            DownloadNow = new RoutedUICommand("DownloadNow", "DownloadNow", typeof(PackageListCommands));
            ViewOnline = new RoutedUICommand("ViewOnline", "ViewOnline", typeof(PackageListCommands));
            CancelDownload = new RoutedUICommand("CancelDownload", "CancelDownload", typeof(PackageListCommands));
            RemoveFromChannel = new RoutedUICommand("RemoveFromChannel", "RemoveFromChannel", typeof(PackageListCommands));
            Share = new RoutedUICommand("Share", "Share", typeof(PackageListCommands));
            Info = new RoutedUICommand("Info", "Info", typeof(PackageListCommands));
            Options = new RoutedUICommand("Options", "Options", typeof(PackageListCommands));
            Pin = new RoutedUICommand("Pin", "Pin", typeof(PackageListCommands));
            Rate = new RoutedUICommand("Rate", "Rate", typeof(PackageListCommands));

            Restore = new RoutedUICommand("Restore", "Restore", typeof(PackageListCommands));

            Cache = new RoutedUICommand("Cache", "Cache", typeof(PackageListCommands));
            Queue = new RoutedUICommand("Queue", "Queue", typeof(PackageListCommands));
            Unqueue = new RoutedUICommand("Unqueue", "Unqueue", typeof(PackageListCommands));

            Link = new RoutedUICommand("Link", "Link", typeof(PackageListCommands));
            Barcode = new RoutedUICommand("Barcode", "Barcode", typeof(PackageListCommands));
            Cast = new RoutedUICommand("Cast", "Cast", typeof(PackageListCommands));
            RemoveChannel = new RoutedUICommand("RemoveChannel", "RemoveChannel", typeof(PackageListCommands));
            Publish = new RoutedUICommand("Publish", "Publish", typeof(PackageListCommands));
            Moderate = new RoutedUICommand("Moderate", "Moderate", typeof(PackageListCommands));
            PlayAll = new RoutedUICommand("PlayAll", "PlayAll", typeof(PackageListCommands));

            // Routed commands are matched by instance, not by name. These MoveUp and MoveDown
            // commands are therefore different from the ones in AttachmentItemCommands, even
            // though the names and text match.
            MoveUp = new RoutedUICommand("MoveUp", "MoveUp", typeof(PackageListCommands));
            MoveDown = new RoutedUICommand("MoveDown", "MoveDown", typeof(PackageListCommands));

        }
        /// <summary>
        /// Declaration order here does not follow the assignment order in the static constructor,
        /// and neither order matters. A new command needs both a property here and an assignment in
        /// the constructor, or the property stays null.
        /// </summary>
        public static RoutedUICommand Cast { get; private set; }
        public static RoutedUICommand Link { get; private set; }
        public static RoutedUICommand Barcode { get; private set; }
        public static RoutedUICommand RemoveChannel { get; private set; }
        public static RoutedUICommand Restore { get; private set; }

        public static RoutedUICommand RemoveFromChannel { get; private set; }

        public static RoutedUICommand Cache { get; private set; }
        public static RoutedUICommand Queue { get; private set; }
        public static RoutedUICommand Unqueue { get; private set; }
        public static RoutedUICommand Dismiss { get; private set; }
        public static RoutedUICommand Log { get; private set; }
        public static RoutedUICommand Stats { get; private set; }
        public static RoutedUICommand Folder { get; private set; }
        public static RoutedUICommand OpenThread { get; private set; }
        public static RoutedUICommand Open { get; private set; }
        public static RoutedUICommand Forward { get; private set; }
        public static RoutedUICommand Respond { get; private set; }
        public static RoutedUICommand MarkNew { get; private set; }
        public static RoutedUICommand MarkRead { get; private set; }
        public static RoutedUICommand FollowUp { get; private set; }
        public static RoutedUICommand ClearFollowUp { get; private set; }
        public static RoutedUICommand Archive { get; private set; }
        public static RoutedUICommand DownloadNow { get; private set; }
        public static RoutedUICommand CancelDownload { get; private set; }
        public static RoutedUICommand ViewOnline { get; private set; }
        public static RoutedUICommand Share { get; private set; }
        public static RoutedUICommand Info { get; private set; }
        public static RoutedUICommand Options { get; private set; }
        public static RoutedUICommand Pin { get; private set; }
        public static RoutedUICommand Rate { get; private set; }
        public static RoutedUICommand Publish { get; private set; }
        public static RoutedUICommand Moderate { get; private set; }
        public static RoutedUICommand PlayAll { get; private set; }
        public static RoutedUICommand MoveUp { get; private set; }
        public static RoutedUICommand MoveDown { get; private set; }
    }
    /// <summary>
    /// Uses the same pattern as PackageListCommands, for the smaller set of commands declared
    /// below.
    /// </summary>
    public class AttachmentItemCommands
    {
        /// <summary>
        /// Passing typeof(AttachmentItemCommands) makes it the OwnerType that WPF reports for each
        /// of these commands.
        /// </summary>
        static AttachmentItemCommands()
        {
            Play = new RoutedUICommand("Play", "Play", typeof(AttachmentItemCommands));
            Pause = new RoutedUICommand("Pause", "Pause", typeof(AttachmentItemCommands));
            Stop = new RoutedUICommand("Stop", "Stop", typeof(AttachmentItemCommands));

            Edit = new RoutedUICommand("Edit", "Edit", typeof(AttachmentItemCommands));
            Delete = new RoutedUICommand("Delete", "Delete", typeof(AttachmentItemCommands));
            // A CommandBinding made for PackageListCommands.MoveUp will not handle this command,
            // and the reverse is also true.
            MoveUp = new RoutedUICommand("MoveUp", "MoveUp", typeof(AttachmentItemCommands));
            MoveDown = new RoutedUICommand("MoveDown", "MoveDown", typeof(AttachmentItemCommands));

            SaveClip = new RoutedUICommand("SaveClip", "SaveClip", typeof(AttachmentItemCommands));
            RenameClip = new RoutedUICommand("RenameClip", "RenameClip", typeof(AttachmentItemCommands));

        }
        /// <summary>
        /// Each getter returns the single instance created in the static constructor, so any
        /// binding that uses it matches by reference.
        /// </summary>
        public static RoutedUICommand Play { get; private set; }
        public static RoutedUICommand Pause { get; private set; }
        public static RoutedUICommand Stop { get; private set; }
        public static RoutedUICommand Edit { get; private set; }
        public static RoutedUICommand Delete { get; private set; }
        public static RoutedUICommand MoveUp { get; private set; }
        public static RoutedUICommand MoveDown { get; private set; }

        /// <summary>
        /// The clip commands are built in the same constructor as the rest, and like them they are
        /// never reassigned after it runs.
        /// </summary>
        public static RoutedUICommand SaveClip { get; private set; }
        public static RoutedUICommand RenameClip { get; private set; }
    }
}
