/*
 * Defines two sets of routed UI commands, one for package lists and one for attachment items, and
 * a user control whose attached Html property shows feed HTML in a WebBrowser. Setting Html on a
 * WebBrowser runs OnHtmlChanged, which passes the text through a MimeKit HtmlToHtml converter. The
 * converter calls FilterHtmlTag for every tag, and that callback drops active-content elements and
 * script-bearing attributes before writing the rest. The filtered string, or an empty page, is
 * then loaded with NavigateToString. The command classes hold no state beyond their static
 * instances, which their static constructors create once.
 */
using MimeKit;
using MimeKit.Text;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Calrorio
{
    /// <summary>
    /// Each command here is one shared instance, and command bindings and XAML references match it
    /// by identity, so code must use these properties rather than create a new RoutedUICommand with
    /// the same name.
    /// </summary>
    public class PackageListCommands
    {
        /// <summary>
        /// Runs once, before any property of the class is first read, so every property is set by
        /// the time XAML or code uses it; each command's display text and name are the same string,
        /// and its owner type is this class.
        /// </summary>
        static PackageListCommands()
        {
            PackageListCommands.Stats = new RoutedUICommand("Stats", "Stats", typeof(PackageListCommands));
            PackageListCommands.Log = new RoutedUICommand("Log", "Log", typeof(PackageListCommands));
            PackageListCommands.OpenThread = new RoutedUICommand("OpenThread", "OpenThread", typeof(PackageListCommands));
            PackageListCommands.Respond = new RoutedUICommand("Respond", "Respond", typeof(PackageListCommands));
            PackageListCommands.Forward = new RoutedUICommand("Forward", "Forward", typeof(PackageListCommands));
            PackageListCommands.Open = new RoutedUICommand("Open", "Open", typeof(PackageListCommands));
            PackageListCommands.MarkNew = new RoutedUICommand("MarkNew", "MarkNew", typeof(PackageListCommands));
            PackageListCommands.MarkRead = new RoutedUICommand("MarkRead", "MarkRead", typeof(PackageListCommands));
            PackageListCommands.FollowUp = new RoutedUICommand("FollowUp", "FollowUp", typeof(PackageListCommands));
            PackageListCommands.ClearFollowUp = new RoutedUICommand("ClearFollowUp", "ClearFollowUp", typeof(PackageListCommands));
            PackageListCommands.Archive = new RoutedUICommand("Archive", "Archive", typeof(PackageListCommands));
            PackageListCommands.Dismiss = new RoutedUICommand("Dismiss", "Dismiss", typeof(PackageListCommands));
            PackageListCommands.Folder = new RoutedUICommand("Folder", "Folder", typeof(PackageListCommands));
            PackageListCommands.DownloadNow = new RoutedUICommand("DownloadNow", "DownloadNow", typeof(PackageListCommands));
            PackageListCommands.ViewOnline = new RoutedUICommand("ViewOnline", "ViewOnline", typeof(PackageListCommands));
            PackageListCommands.CancelDownload = new RoutedUICommand("CancelDownload", "CancelDownload", typeof(PackageListCommands));
            PackageListCommands.RemoveFromChannel = new RoutedUICommand("RemoveFromChannel", "RemoveFromChannel", typeof(PackageListCommands));
            PackageListCommands.Share = new RoutedUICommand("Share", "Share", typeof(PackageListCommands));
            PackageListCommands.Info = new RoutedUICommand("Info", "Info", typeof(PackageListCommands));
            PackageListCommands.Options = new RoutedUICommand("Options", "Options", typeof(PackageListCommands));
            PackageListCommands.Restore = new RoutedUICommand("Restore", "Restore", typeof(PackageListCommands));
            PackageListCommands.Cache = new RoutedUICommand("Cache", "Cache", typeof(PackageListCommands));
            PackageListCommands.Queue = new RoutedUICommand("Queue", "Queue", typeof(PackageListCommands));
            PackageListCommands.Unqueue = new RoutedUICommand("Unqueue", "Unqueue", typeof(PackageListCommands));
            PackageListCommands.Link = new RoutedUICommand("Link", "Link", typeof(PackageListCommands));
            PackageListCommands.RemoveChannel = new RoutedUICommand("RemoveChannel", "RemoveChannel", typeof(PackageListCommands));
        }

        /// <summary>
        /// The private setters leave the static constructor as the only place that assigns these
        /// commands.
        /// </summary>
        public static RoutedUICommand Restore { get; private set; }
        public static RoutedUICommand RemoveFromChannel { get; private set; }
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
        public static RoutedUICommand Cache { get; private set; }
        public static RoutedUICommand Queue { get; private set; }
        public static RoutedUICommand Unqueue { get; private set; }
        public static RoutedUICommand Link { get; private set; }
        public static RoutedUICommand RemoveChannel { get; private set; }
    }

    /// <summary>
    /// Folder here and PackageListCommands.Folder are separate instances with different owner
    /// types, so a binding for one does not handle the other.
    /// </summary>
    public class AttachmentItemCommands
    {
        /// <summary>
        /// Same pattern as PackageListCommands: each instance is built once here before first use,
        /// with its name doubling as its display text.
        /// </summary>
        static AttachmentItemCommands()
        {
            AttachmentItemCommands.Play = new RoutedUICommand("Play", "Play", typeof(AttachmentItemCommands));
            AttachmentItemCommands.Pause = new RoutedUICommand("Pause", "Pause", typeof(AttachmentItemCommands));
            AttachmentItemCommands.Stop = new RoutedUICommand("Stop", "Stop", typeof(AttachmentItemCommands));
            AttachmentItemCommands.Edit = new RoutedUICommand("Edit", "Edit", typeof(AttachmentItemCommands));
            AttachmentItemCommands.Convert = new RoutedUICommand("Convert", "Convert", typeof(AttachmentItemCommands));
            AttachmentItemCommands.Folder = new RoutedUICommand("Folder", "Folder", typeof(AttachmentItemCommands));
            AttachmentItemCommands.Delete = new RoutedUICommand("Delete", "Delete", typeof(AttachmentItemCommands));
            AttachmentItemCommands.MoveUp = new RoutedUICommand("MoveUp", "MoveUp", typeof(AttachmentItemCommands));
            AttachmentItemCommands.MoveDown = new RoutedUICommand("MoveDown", "MoveDown", typeof(AttachmentItemCommands));
            AttachmentItemCommands.SaveClip = new RoutedUICommand("SaveClip", "SaveClip", typeof(AttachmentItemCommands));
            AttachmentItemCommands.RenameClip = new RoutedUICommand("RenameClip", "RenameClip", typeof(AttachmentItemCommands));
            AttachmentItemCommands.Rotate = new RoutedUICommand("Rotate", "Rotate", typeof(AttachmentItemCommands));
            AttachmentItemCommands.CopyImage = new RoutedUICommand("CopyImage", "CopyImage", typeof(AttachmentItemCommands));
            AttachmentItemCommands.CopyPath = new RoutedUICommand("CopyPath", "CopyPath", typeof(AttachmentItemCommands));
        }

        public static RoutedUICommand Play { get; private set; }
        public static RoutedUICommand Pause { get; private set; }
        public static RoutedUICommand Stop { get; private set; }
        public static RoutedUICommand Folder { get; private set; }
        public static RoutedUICommand Edit { get; private set; }
        public static RoutedUICommand Convert { get; private set; }
        public static RoutedUICommand Delete { get; private set; }
        public static RoutedUICommand MoveUp { get; private set; }
        public static RoutedUICommand MoveDown { get; private set; }
        public static RoutedUICommand SaveClip { get; private set; }
        public static RoutedUICommand RenameClip { get; private set; }
        public static RoutedUICommand Rotate { get; private set; }
        public static RoutedUICommand CopyImage { get; private set; }
        public static RoutedUICommand CopyPath { get; private set; }
    }

    /// <summary>
    /// Interaction logic for RSSFeedItem.xaml
    /// </summary>
    public partial class RSSFeedItem : UserControl
    {
        public RSSFeedItem()
        {
            InitializeComponent();
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Registered as attached with this control as owner, but read and written on WebBrowser
        /// instances; every new value calls OnHtmlChanged.
        /// </summary>
        public static readonly DependencyProperty HtmlProperty =
            DependencyProperty.RegisterAttached("Html", typeof(string), typeof(RSSFeedItem), new FrameworkPropertyMetadata(OnHtmlChanged));

        /// <summary>
        /// The attribute only limits where designers offer the property; the WebBrowser parameter
        /// types restrict it in code as well.
        /// </summary>
        [System.Windows.AttachedPropertyBrowsableForType(typeof(WebBrowser))]
        public static string GetHtml(WebBrowser d)
        {
            return (string)d.GetValue(HtmlProperty);
        }

        public static void SetHtml(WebBrowser d, string value)
        {
            d.SetValue(HtmlProperty, value);
        }

        static void OnHtmlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // On any other object the value is stored, but nothing is shown.
            WebBrowser browser = d as WebBrowser;

            if (browser != null)
            {
                string html = e.NewValue as string;

                // A null value skips filtering. Any other string, including an empty one, goes
                // through the converter first.
                if (html != null)
                {
                    // A new converter is built for each change; FilterComments drops HTML
                    // comments, and every tag is handed to FilterHtmlTag to be written or removed.
                    var converter = new HtmlToHtml
                    {
                        FilterHtml = true,
                        FilterComments = true,
                        HtmlTagCallback = FilterHtmlTag
                    };

                    html = converter.Convert(html);
                }

                // NavigateToString does not accept null or empty text, so an empty page is shown
                // instead.
                if (string.IsNullOrEmpty(html))
                    html = "<html></html>";

                // The string is loaded as the whole document, so a feed with no text shows a blank
                // page.
                browser.NavigateToString(html);
            }

        }

        /// <summary>
        /// Called by the converter for each start or end tag. For a tag it keeps, the callback
        /// writes the tag itself: the start tag is written without attributes, and each attribute
        /// is then written or skipped, so one rejected attribute costs only that attribute, not the
        /// element.
        /// </summary>
        private static void FilterHtmlTag(HtmlTagContext ctx, HtmlWriter htmlWriter)
        {
            // Listed elements go along with their end tag and everything between them, e.g.
            // <script>alert(1)</script> leaves nothing, and the text inside <style> never reaches
            // the page.
            if (ctx.TagId == HtmlTagId.Script || ctx.TagId == HtmlTagId.Object ||
                ctx.TagId == HtmlTagId.Embed || ctx.TagId == HtmlTagId.Applet ||
                ctx.TagId == HtmlTagId.IFrame || ctx.TagId == HtmlTagId.Frame ||
                ctx.TagId == HtmlTagId.FrameSet || ctx.TagId == HtmlTagId.Meta ||
                ctx.TagId == HtmlTagId.Base || ctx.TagId == HtmlTagId.Style)
            {
                ctx.DeleteTag = true;
                ctx.DeleteEndTag = true;
                ctx.SuppressInnerContent = true;
                return;
            }

            // A stylesheet link has no end tag, so suppressing its inner content would drop the
            // rest of the feed; only the tag goes.
            if (ctx.TagId == HtmlTagId.Link)
            {
                ctx.DeleteTag = true;
                return;
            }

            // End tags carry no attributes, so they are written whole and the attribute loop is
            // skipped.
            if (ctx.IsEndTag)
            {
                ctx.WriteTag(htmlWriter, true);
                return;
            }

            // The false argument writes only the tag name; the loop below decides which attributes
            // follow it.
            ctx.WriteTag(htmlWriter, false);

            foreach (var attribute in ctx.Attributes)
            {
                // Event handler attributes such as onclick or onload are left out by name alone,
                // whatever their value.
                if (attribute.Name.StartsWith("on", StringComparison.OrdinalIgnoreCase))
                    continue;

                // A valueless attribute such as disabled has a null Value and is written
                // unchanged.
                if (attribute.Value != null)
                {
                    // Trimming first means leading spaces cannot hide a scheme, e.g. "
                    // javascript:alert(1)" is still caught.
                    string value = attribute.Value.Trim();

                    // The scheme checks look only at the start of the value, while expression( is
                    // searched for anywhere, e.g. style="width: expression(alert(1))" is dropped.
                    if (value.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase) ||
                        value.StartsWith("vbscript:", StringComparison.OrdinalIgnoreCase) ||
                        value.IndexOf("expression(", StringComparison.OrdinalIgnoreCase) >= 0)
                        continue;
                }

                // Reached only by attributes that passed both the name check and the value checks.
                htmlWriter.WriteAttribute(attribute);
            }
        }
    }
}
