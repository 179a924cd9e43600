/*
 * Shows a confirmation page that summarizes an SSPlayList before it is shared: a main thumbnail,
 * an attachments list, share-option badges and a Sharing With card, each hidden when the playlist
 * has nothing for it. The constructor does all setup in one pass, setting the playlist as
 * DataContext and filling the cards through the Populate and Resolve helpers, so the attachment
 * and share-option lists are built once. Thumbnails follow a fixed priority: the item's
 * ThumbnailURL, then the item's own file if it has an image extension, then a sibling file with
 * _thumbnail.jpg appended, then a fallback. The chosen thumbnail path is written back to the first
 * playlist item, both at construction and when the user picks one from the toggleable picker.
 * Several buttons raise the single ButtonClicked event with the button and page, and the
 * subscriber decides what to do.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using System.Net.Http;
using System.Windows;
using System.Windows.Media.Imaging;
using Microsoft.Identity.Client;
using Microsoft.Win32;
using TelmeTo;
using System.Windows.Controls;
using System.Windows.Media;
using System.Speech.Synthesis;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for ValidatePackageConfirmation.xaml
    /// </summary>
    public partial class ValidatePackageConfirmation : System.Windows.Controls.Page
    {
        /// <summary>
        /// The playlist being confirmed; it is also the page's DataContext, and the page writes
        /// thumbnail choices back into its first item's ThumbnailURL.
        /// </summary>
        private SSPlayList Playlist;

        // Share options platform icons
        private static readonly Dictionary<string, (string IconData, string Color)> PlatformIcons =
            new Dictionary<string, (string, string)>(StringComparer.OrdinalIgnoreCase)
            {
                { "facebook",  ("M1.6,0L30,0C30.9,0,31.7,0.8,31.7,1.8L31.7,30.2C31.7,31.2,30.9,32,30,32L21.8,32 21.8,18.9 25.8,18.9 25.8,14.6 21.8,14.6 21.8,13.2C21.8,12.1,22.6,11.3,23.7,11.3L25.8,11.3 25.8,7 21.2,7C18.5,7,16.3,9.2,16.3,12L16.3,14.6 12.7,14.6 12.7,18.9 16.3,18.9 16.3,32 1.6,32C0.7,32,0,31.2,0,30.2L0,1.8C0,0.8,0.7,0,1.6,0z", "#1877F2") },
                { "instagram", ("M16,11.5C13.5,11.5,11.5,13.5,11.5,16C11.5,18.5,13.5,20.5,16,20.5C18.5,20.5,20.5,18.5,20.5,16C20.5,13.5,18.5,11.5,16,11.5z M28,10.5L28,21.5C28,25.1,25.1,28,21.5,28L10.5,28C6.9,28,4,25.1,4,21.5L4,10.5C4,6.9,6.9,4,10.5,4L21.5,4C25.1,4,28,6.9,28,10.5z M24,10.5C24,9.1,22.9,8,21.5,8L10.5,8C9.1,8,8,9.1,8,10.5L8,21.5C8,22.9,9.1,24,10.5,24L21.5,24C22.9,24,24,22.9,24,21.5z M23,7L25,7 25,9 23,9z", "#E4405F") },
                { "youtube",   ("M31.7,8.6C31.3,7.1,30.1,6,28.7,5.6C26.2,5,16,5,16,5C16,5,5.8,5,3.3,5.6C1.9,6,0.7,7.1,0.3,8.6C0,11,0,16,0,16C0,16,0,21,0.3,23.4C0.7,24.9,1.9,26,3.3,26.4C5.8,27,16,27,16,27C16,27,26.2,27,28.7,26.4C30.1,26,31.3,24.9,31.7,23.4C32,21,32,16,32,16C32,16,32,11,31.7,8.6z M13,21L13,11 21,16z", "#FF0000") },
                { "twitter",   ("M5.3,3L13.1,14.1 5,22 6.8,22 13.9,15.2 19.7,22 26.7,22 18.4,10.2 25.9,3 24.1,3 17.6,9.1 12.3,3z M8.2,4.4L11.7,4.4 23.8,20.6 20.3,20.6z", "#000000") },
                { "reddit",    ("M16,2C8.3,2,2,8.3,2,16C2,23.7,8.3,30,16,30C23.7,30,30,23.7,30,16C30,8.3,23.7,2,16,2z M26.5,16.5C26.5,17.3,26.1,18,25.5,18.4C25.5,18.6,25.5,18.8,25.5,19C25.5,22.3,21.2,25,16,25C10.8,25,6.5,22.3,6.5,19C6.5,18.8,6.5,18.6,6.5,18.4C5.9,18,5.5,17.3,5.5,16.5C5.5,15.4,6.4,14.5,7.5,14.5C8,14.5,8.5,14.7,8.8,15C10.3,13.9,12.3,13.3,14.5,13.2L15.5,8.5L19,9.3C19.2,8.5,19.9,8,20.8,8C21.8,8,22.5,8.8,22.5,9.8C22.5,10.8,21.7,11.5,20.8,11.5C19.9,11.5,19.2,10.8,19,10L16,9.3L15.2,13.2C17.3,13.3,19.3,13.9,20.8,15C21.1,14.7,21.6,14.5,22.1,14.5C23.2,14.5,24.1,15.4,24.1,16.5C24.1,17.3,23.7,18,23.1,18.4z M12,17C11.2,17,10.5,17.7,10.5,18.5C10.5,19.3,11.2,20,12,20C12.8,20,13.5,19.3,13.5,18.5C13.5,17.7,12.8,17,12,17z M19.5,21.5C18.8,22.2,17.5,22.5,16,22.5C14.5,22.5,13.2,22.2,12.5,21.5C12.3,21.3,12.3,21,12.5,20.8C12.7,20.6,13,20.6,13.2,20.8C13.7,21.3,14.7,21.5,16,21.5C17.3,21.5,18.3,21.3,18.8,20.8C19,20.6,19.3,20.6,19.5,20.8C19.7,21,19.7,21.3,19.5,21.5z M20,20C19.2,20,18.5,19.3,18.5,18.5C18.5,17.7,19.2,17,20,17C20.8,17,21.5,17.7,21.5,18.5C21.5,19.3,20.8,20,20,20z", "#FF4500") },
                { "vimeo",     ("M32,8.6C31.9,12.3,29.5,17.4,25,24C20.3,30.8,16.3,34.2,13,34.2C10.9,34.2,9.2,32.1,7.8,28L4.5,15.4C3.4,11.3,2.3,9.3,1.1,9.3C0.8,9.3,-0.1,9.9,-1.4,11.1L-3,9.2 0.6,6.6 4.2,3C6.5,0.9,8.2,-0.3,9.4,-0.5L9.9,-0.5C12.3,-0.5,13.8,1.6,14.4,5.7L15.6,14.4C16.8,18.3,17.7,20.2,18.6,20.2C19.3,20.2,20.4,18.9,21.9,16.3C23.4,13.7,24.2,11.8,24.3,10.5C24.3,8.8,23.5,7.9,21.9,7.9C21.1,7.9,20.2,8.1,19.3,8.5C20.9,2.5,24.1,-0.5,28.6,-0.5L29,-0.5C31.2,-0.5,32.2,2.5,32,8.6z", "#1AB7EA") }
            };
        /// <summary>
        /// Icon path used for any share option whose platform prefix is not a key of PlatformIcons;
        /// PopulateShareOptions pairs it with a default color.
        /// </summary>
        private const string FallbackIcon = "M18,16.1C17.2,16.1,16.6,16.4,16,16.9L8.9,12.7C9,12.5,9,12.2,9,12C9,11.8,9,11.5,8.9,11.3L16,7.2C16.5,7.7,17.2,8,18,8C19.7,8,21,6.7,21,5C21,3.3,19.7,2,18,2C16.3,2,15,3.3,15,5C15,5.2,15,5.5,15.1,5.7L8,9.8C7.5,9.3,6.8,9,6,9C4.3,9,3,10.3,3,12C3,13.7,4.3,15,6,15C6.8,15,7.5,14.7,8,14.2L15.2,18.4C15.1,18.6,15.1,18.8,15.1,19C15.1,20.6,16.4,21.9,18,21.9C19.6,21.9,20.9,20.6,20.9,19C20.9,17.4,19.6,16.1,18,16.1z";

        /// <summary>
        /// Expects a non-null playlist, since its members are read directly; the collections inside
        /// it may be null or empty, and each card handles that case.
        /// </summary>
        public ValidatePackageConfirmation(SSPlayList playlist)
        {
            Playlist = playlist;

            // InitializeComponent must run before any named control such as ThumbnailImage or
            // AttachmentsCard is touched below, or those fields are still null.
            this.InitializeComponent();
            this.DataContext = Playlist;

            // --- Thumbnail: prefer user-selected ThumbnailURL, then playlist item resolution ---
            var firstItem = playlist.PlayListItems?.FirstOrDefault();
            string resolvedThumbPath;
            // ResolveMainThumbnail accepts a null item (null or empty PlayListItems) and still
            // returns the fallback image.
            ThumbnailImage.Source = ResolveMainThumbnail(firstItem, out resolvedThumbPath);
            // Only an empty ThumbnailURL is filled in, so an existing path is never overwritten
            // here. ResolveMainThumbnail sets resolvedThumbPath on every return, so an item with
            // no usable image gets the fallback remote path stored, and that path then appears as
            // a choice in the thumbnail picker.
            if (firstItem != null && string.IsNullOrEmpty(firstItem.ThumbnailURL) && !string.IsNullOrEmpty(resolvedThumbPath))
            {
                // Cache the resolved path on the item
                firstItem.ThumbnailURL = resolvedThumbPath;
            }

            // --- Attachments: only show when 2+ items; hide entire card otherwise ---
            var itemCount = playlist.PlayListItems?.Count ?? 0;
            // A null list counts as zero items, so both zero and one item hide the card.
            if (itemCount <= 1)
            {
                AttachmentsCard.Visibility = Visibility.Collapsed;
            }
            else
            {
                // For example, three items give the header ATTACHMENTS (3 ITEMS).
                AttachmentsHeader.Text = $"ATTACHMENTS ({itemCount} ITEMS)";
                PopulateAttachmentsList();
            }

            // --- Share Options card ---
            bool hasShareOptions = playlist.ShareOptions != null && playlist.ShareOptions.Count > 0;
            // The card is shown only when there is at least one option, so PopulateShareOptions is
            // never called with a null or empty list.
            ShareOptionsCard.Visibility = hasShareOptions ? Visibility.Visible : Visibility.Collapsed;
            if (hasShareOptions)
            {
                PopulateShareOptions(playlist.ShareOptions);
            }

            // --- Sharing With card (recipients / channels) ---
            bool hasRecipients = playlist.Recipients != null && playlist.Recipients.Count > 0;
            bool hasChannels = playlist.Channels != null && playlist.Channels.Count > 0;
            // This page sets only this card's visibility; nothing here fills its content.
            SharingWithCard.Visibility = (hasRecipients || hasChannels) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Shared by several buttons; the subscriber tells them apart by the Button passed along.
        /// If sender is not a Button, null is forwarded.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            FireButtonClickedEvent(b, this);
        }

        public delegate void ButtonClickedEventHandler(Button b, ValidatePackageConfirmation p);
        /// <summary>
        /// Raised for Button_Click, ChangeShareOptions_Click and ChangeSubject_Click alike, with
        /// the clicked button and this page.
        /// </summary>
        public event ButtonClickedEventHandler ButtonClicked;

        private void FireButtonClickedEvent(Button button, ValidatePackageConfirmation page)
        {
            // With no subscribers the click is dropped silently.
            if (this.ButtonClicked != null)
            {
                this.ButtonClicked(button, page);
            }
        }

        // --- Attachments list ---
        private class AttachmentDisplayItem
        {
            /// <summary>
            /// Row model for PlaylistItemsList; size and date end up as empty strings when unknown,
            /// while the description and thumbnail may be null.
            /// </summary>
            public string DisplayName { get; set; }
            public string DisplayDescription { get; set; }
            public string DisplaySize { get; set; }
            public string DisplayDate { get; set; }
            public BitmapImage ThumbnailSource { get; set; }
        }

        /// <summary>
        /// Builds one row per playlist item, in list order, and assigns the whole list to
        /// PlaylistItemsList at the end. File details come from disk when the file exists and from
        /// the item's own fields otherwise.
        /// </summary>
        private void PopulateAttachmentsList()
        {
            // Returns without touching ItemsSource when there is no item list; the constructor
            // calls this only with two or more items.
            if (Playlist?.PlayListItems == null) return;

            var displayItems = new List<AttachmentDisplayItem>();
            foreach (var item in Playlist.PlayListItems)
            {
                var adi = new AttachmentDisplayItem();

                // Try to resolve file info from local path
                if (!string.IsNullOrEmpty(item.FilePath))
                {
                    // FileInfo throws for malformed paths, such as ones with illegal characters,
                    // and the catch turns that into a name-only row.
                    try
                    {
                        var fi = new FileInfo(item.FilePath);
                        // The name is taken from the path even when the file is missing, so a
                        // missing file still shows its file name but no size or date from disk.
                        adi.DisplayName = fi.Name;
                        if (fi.Exists)
                        {
                            adi.DisplaySize = SSFile.GetFileSizeString(fi.Length);
                            // Formats as abbreviated month, day without a leading zero and
                            // four-digit year, using the current culture's month names.
                            adi.DisplayDate = fi.LastWriteTime.ToString("MMM d, yyyy");
                        }
                    }
                    catch
                    {
                        // Reached only when the path could not be parsed; Name is preferred, and
                        // the raw path is shown if Name is null.
                        adi.DisplayName = item.Name ?? item.FilePath;
                    }
                }
                else
                {
                    // Items without a local path fall back to Name, then URL, then a fixed label.
                    adi.DisplayName = item.Name ?? item.URL ?? "Attachment";
                }

                // Fall back to item properties
                if (string.IsNullOrEmpty(adi.DisplaySize))
                {
                    // Used when the file was missing or unreadable; a FileSize of zero or less
                    // leaves the size blank.
                    adi.DisplaySize = item.FileSize > 0 ? SSFile.GetFileSizeString(item.FileSize) : "";
                }
                if (string.IsNullOrEmpty(adi.DisplayDate))
                {
                    // Turns a null date into an empty string so every row carries a string.
                    adi.DisplayDate = "";
                }
                adi.DisplayDescription = item.Description;

                // Resolve item thumbnail
                adi.ThumbnailSource = ResolveItemThumbnail(item);

                displayItems.Add(adi);
            }

            PlaylistItemsList.ItemsSource = displayItems;
        }

        /// <summary>
        /// Small counterpart of ResolveMainThumbnail, decoded 88 pixels wide: same order of
        /// ThumbnailURL, image file, then _thumbnail.jpg sibling, but without the folder-relative
        /// lookup, and ending in the app's Attachment.png icon. Any exception returns null, leaving
        /// the row without an image.
        /// </summary>
        private BitmapImage ResolveItemThumbnail(SSPlayListItem item)
        {
            try
            {
                // Priority: ThumbnailURL > filepath thumbnail > attachment icon
                if (!string.IsNullOrEmpty(item.ThumbnailURL))
                {
                    // A case-sensitive prefix test, so both http and https URLs match; such a URI
                    // is handed to BitmapImage without checking that it downloads.
                    if (item.ThumbnailURL.StartsWith("http"))
                    {
                        return new BitmapImage(new Uri(item.ThumbnailURL));
                    }
                    // A ThumbnailURL that is neither a URL nor an existing file is skipped, and
                    // the file path checks run next.
                    if (File.Exists(item.ThumbnailURL))
                    {
                        return LoadLocalBitmap(item.ThumbnailURL, decodeWidth: 88);
                    }
                }

                // If the file itself is an image, use it directly
                if (!string.IsNullOrEmpty(item.FilePath) && File.Exists(item.FilePath))
                {
                    // Lowercased so .JPG and .jpg match the same list.
                    var ext = Path.GetExtension(item.FilePath).ToLower();
                    if (ext == ".jpg" || ext == ".jpeg" || ext == ".png" || ext == ".bmp" || ext == ".gif")
                    {
                        return LoadLocalBitmap(item.FilePath, decodeWidth: 88);
                    }

                    // Check for _thumbnail.jpg
                    var thumbPath = item.FilePath + "_thumbnail.jpg";
                    // The sibling path is the full file name plus the suffix, so clip.mp4 becomes
                    // clip.mp4_thumbnail.jpg in the same folder.
                    if (File.Exists(thumbPath))
                    {
                        return LoadLocalBitmap(thumbPath, decodeWidth: 88);
                    }
                }

                // Fallback to the attachment icon
                var attachmentIcon = App.GetImagePath("Attachment.png");
                // If the icon file is missing too, control falls through to return null.
                if (File.Exists(attachmentIcon))
                {
                    return LoadLocalBitmap(attachmentIcon, decodeWidth: 88);
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Loads a local image scaled to decodeWidth pixels wide; setting only the width keeps the
        /// aspect ratio. Exceptions from opening or decoding propagate to the caller.
        /// </summary>
        private BitmapImage LoadLocalBitmap(string path, int decodeWidth = 88)
        {
            var bmp = new BitmapImage();
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                bmp.BeginInit();
                // OnLoad makes EndInit read the whole stream into memory, which is required
                // because the stream is disposed when the using block ends; it also releases the
                // file afterwards.
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.DecodePixelWidth = decodeWidth;
                bmp.StreamSource = stream;
                bmp.EndInit();
            }
            return bmp;
        }


        /// <summary>
        /// Chooses the large preview image for one item and reports through resolvedPath the path
        /// or URL of the image it returned. Order: ThumbnailURL as a URL, as an existing path, or
        /// relative to the item's folder; then the item's file if it is an image; then its
        /// _thumbnail.jpg sibling; finally a fixed remote image. Any exception in these attempts is
        /// swallowed and leads to the fallback.
        /// </summary>
        private BitmapImage ResolveMainThumbnail(SSPlayListItem item, out string resolvedPath)
        {
            resolvedPath = null;

            if (item != null)
            {
                try
                {
                    // Prefer ThumbnailURL (user-selected or auto-resolved)
                    if (!string.IsNullOrEmpty(item.ThumbnailURL))
                    {
                        if (item.ThumbnailURL.StartsWith("http"))
                        {
                            resolvedPath = item.ThumbnailURL;
                            return new BitmapImage(new Uri(item.ThumbnailURL));
                        }
                        if (File.Exists(item.ThumbnailURL))
                        {
                            // resolvedPath is set before loading; if LoadLocalBitmap then throws,
                            // the catch leads to the fallback, which overwrites it.
                            resolvedPath = item.ThumbnailURL;
                            return LoadLocalBitmap(item.ThumbnailURL, decodeWidth: 280);
                        }
                        // Path that doesn't exist — try relative to the item's folder
                        if (!string.IsNullOrEmpty(item.FilePath))
                        {
                            // GetDirectoryName returns null for a root path, which the next check
                            // guards.
                            var dir = Path.GetDirectoryName(item.FilePath);
                            if (dir != null)
                            {
                                // For example, FilePath C:\media\a.mp4 with ThumbnailURL
                                // thumbs\a.jpg tries C:\media\thumbs\a.jpg.
                                var tryPath = Path.Combine(dir, item.ThumbnailURL);
                                if (File.Exists(tryPath))
                                {
                                    resolvedPath = tryPath;
                                    return LoadLocalBitmap(tryPath, decodeWidth: 280);
                                }
                            }
                        }
                    }

                    // FilePath fallback: if the file itself is an image, use it directly
                    if (!string.IsNullOrEmpty(item.FilePath) && File.Exists(item.FilePath))
                    {
                        var ext = Path.GetExtension(item.FilePath).ToLower();
                        if (ext == ".jpg" || ext == ".jpeg" || ext == ".png" || ext == ".bmp" || ext == ".gif")
                        {
                            resolvedPath = item.FilePath;
                            // Decoded at 280 pixels wide, larger than the 88 used for attachment
                            // rows.
                            return LoadLocalBitmap(item.FilePath, decodeWidth: 280);
                        }

                        // Auto-resolve _thumbnail.jpg in the same folder
                        var thumbPath = item.FilePath + "_thumbnail.jpg";
                        if (File.Exists(thumbPath))
                        {
                            resolvedPath = thumbPath;
                            return LoadLocalBitmap(thumbPath, decodeWidth: 280);
                        }
                    }
                }
                catch { }
            }

            // No-preview fallback
            resolvedPath = "https://cdn.example/images/text.png";
            // Reached for a null item, when no candidate exists, or after any exception above; the
            // resolvedPath assignment just before this keeps the reported path in step with this
            // image.
            return new BitmapImage(new Uri("https://cdn.example/images/text.png"));
        }

        // --- Change Share Options ---
        private void ChangeShareOptions_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Forwards through the same ButtonClicked event as the other buttons; this page does
            // not change the share options itself.
            Button b = sender as Button;
            FireButtonClickedEvent(b, this);
        }

        // --- Share Options ---
        private class ShareOptionDisplayItem
        {
            public string DisplayName { get; set; }
            public string IconData { get; set; }
            public Brush Color { get; set; }
        }

        /// <summary>
        /// Turns each option string into a name, icon and brush for ShareOptionsList. The text
        /// before the first hyphen picks the platform and its icon; the shown name is that prefix
        /// in title case, unless the option has four or more hyphen-separated parts, in which case
        /// the last part is shown with underscores as spaces.
        /// </summary>
        private void PopulateShareOptions(List<string> shareOptions)
        {
            var items = new List<ShareOptionDisplayItem>();
            foreach (var opt in shareOptions)
            {
                // Derive platform name from value e.g. "facebook-homepage-page-administrator" => "Facebook"
                var parts = opt.Split('-');
                // Split always returns at least one element for a non-null string, so parts[0] is
                // the text before the first hyphen, or the whole option when there is none.
                var platform = parts.Length > 0 ? parts[0] : opt;

                // ToTitleCase capitalizes the first letter and lowercases the rest, so
                // youtube-channel shows as Youtube.
                var displayName = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(platform);
                if (parts.Length > 3)
                {
                    // For example, reddit-a-b-My_Page has four parts and shows My Page.
                    displayName = parts[parts.Length - 1].Replace("_", " ");
                }

                // Generic icon unless the platform is known
                var iconData = FallbackIcon;
                var iconColor = "#555555";
                // PlatformIcons ignores case, so Facebook and facebook find the same icon.
                if (PlatformIcons.TryGetValue(platform, out var icon))
                {
                    iconData = icon.IconData;
                    iconColor = icon.Color;
                }

                Brush brush;
                // The table and default colors all parse; the catch only matters if an entry
                // ColorConverter cannot read is added.
                try
                {
                    brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(iconColor));
                }
                catch
                {
                    brush = new SolidColorBrush(Colors.Gray);
                }

                items.Add(new ShareOptionDisplayItem
                {
                    DisplayName = displayName,
                    IconData = iconData,
                    Color = brush
                });
            }
            // Assigned once after the loop, replacing any earlier list.
            ShareOptionsList.ItemsSource = items;
        }

        /// <summary>
        /// Another ButtonClicked forwarder; the subject change is left to the subscriber.
        /// </summary>
        private void ChangeSubject_Click(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            FireButtonClickedEvent(b, this);
        }

        // --- Change Thumbnail ---
        private class ThumbnailOption
        {
            /// <summary>
            /// One picker entry; Path is what gets written to ThumbnailURL when it is chosen,
            /// either a local file path or a URL.
            /// </summary>
            public BitmapImage ImageSource { get; set; }
            public string Path { get; set; }
        }

        /// <summary>
        /// Toggles the thumbnail picker: a click while it is open closes it, otherwise the option
        /// list is rebuilt on every opening. Per item it gathers the image file, its _thumbnail.jpg
        /// sibling and its ThumbnailURL, then the bundled default images, each path at most once.
        /// </summary>
        private void ChangeThumbnail_Click(object sender, RoutedEventArgs e)
        {
            // Toggle picker visibility
            if (ThumbnailPickerCard.Visibility == Visibility.Visible)
            {
                ThumbnailPickerCard.Visibility = Visibility.Collapsed;
                return;
            }

            // Build thumbnail options from playlist items and default images
            var options = new List<ThumbnailOption>();
            // Compared without case, so one file written with different letter case is offered
            // once. A path enters the set before it is loaded, so a file that then fails in
            // AddLocalOption still counts as used.
            var usedPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Gather thumbnails from playlist items
            if (Playlist?.PlayListItems != null)
            {
                foreach (var item in Playlist.PlayListItems)
                {
                    // Item file itself if image
                    if (!string.IsNullOrEmpty(item.FilePath) && File.Exists(item.FilePath))
                    {
                        var ext = Path.GetExtension(item.FilePath).ToLower();
                        if (ext == ".jpg" || ext == ".jpeg" || ext == ".png" || ext == ".bmp" || ext == ".gif")
                        {
                            if (usedPaths.Add(item.FilePath))
                            {
                                AddLocalOption(options, item.FilePath);
                            }
                        }

                        // _thumbnail.jpg
                        var thumbPath = item.FilePath + "_thumbnail.jpg";
                        // && short-circuits, so a missing file never enters the set.
                        if (File.Exists(thumbPath) && usedPaths.Add(thumbPath))
                        {
                            AddLocalOption(options, thumbPath);
                        }
                    }

                    // ThumbnailURL
                    if (!string.IsNullOrEmpty(item.ThumbnailURL) && usedPaths.Add(item.ThumbnailURL))
                    {
                        // A ThumbnailURL equal to a path already added above is skipped. Local
                        // paths also go through AddUrlOption, where an absolute path becomes a
                        // file URI and a relative one throws and is skipped.
                        AddUrlOption(options, item.ThumbnailURL);
                    }
                }
            }

            // Default images
            string[] defaultImageNames = {
                "lighthouse-dark.png", "lighthouse-light.png", "LighthouseBlackBG.png",
                "Television.png", "Blog.png", "world.png"
            };

            foreach (var imgName in defaultImageNames)
            {
                var imgPath = App.GetImagePath(imgName);
                // Default images whose resolved path does not exist are skipped.
                if (File.Exists(imgPath) && usedPaths.Add(imgPath))
                {
                    AddLocalOption(options, imgPath);
                }
            }

            // With no options the picker stays closed and the click only logs.
            if (options.Count == 0)
            {
                App.LogEvent("ChangeThumbnail: No thumbnail options available");
                return;
            }

            ThumbnailPickerList.ItemsSource = options;
            ThumbnailPickerCard.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Like LoadLocalBitmap but 240 pixels wide, adding the option only if loading succeeds;
        /// errors are swallowed so one unreadable file does not stop the picker from opening.
        /// </summary>
        private void AddLocalOption(List<ThumbnailOption> options, string filePath)
        {
            try
            {
                var bmp = new BitmapImage();
                using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    bmp.BeginInit();
                    bmp.CacheOption = BitmapCacheOption.OnLoad;
                    bmp.DecodePixelWidth = 240;
                    bmp.StreamSource = stream;
                    bmp.EndInit();
                }
                options.Add(new ThumbnailOption { ImageSource = bmp, Path = filePath });
            }
            catch { }
        }

        private void AddUrlOption(List<ThumbnailOption> options, string url)
        {
            try
            {
                // The Uri constructor throws for relative or malformed strings, which skips the
                // option; a remote image that later fails to download is not caught here.
                var bmp = new BitmapImage(new Uri(url));
                options.Add(new ThumbnailOption { ImageSource = bmp, Path = url });
            }
            catch { }
        }

        /// <summary>
        /// Shows the chosen thumbnail and stores its Path on the first playlist item, overwriting
        /// any earlier value, unlike the constructor, which fills only an empty ThumbnailURL.
        /// </summary>
        private void ThumbnailPickerList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var selected = ThumbnailPickerList.SelectedItem as ThumbnailOption;
            // Null arrives when nothing is selected, including the event raised by the reset to
            // null below.
            if (selected == null) return;

            // Update preview
            ThumbnailImage.Source = selected.ImageSource;

            // Cache on the first playlist item
            var item = Playlist?.PlayListItems?.FirstOrDefault();
            if (item != null)
            {
                item.ThumbnailURL = selected.Path;
            }

            // Collapse picker
            ThumbnailPickerCard.Visibility = Visibility.Collapsed;
            // Clearing the selection lets the same option be picked again later; the
            // SelectionChanged this raises returns at the null check.
            ThumbnailPickerList.SelectedItem = null;

            App.LogEvent($"ChangeThumbnail: Selected thumbnail '{selected.Path}'");
        }

        /// <summary>
        /// Hides the container of a picker Image whose source failed to load; senders that are not
        /// an Image, or whose parent is not a FrameworkElement, are ignored.
        /// </summary>
        private void ThumbnailOption_ImageFailed(object sender, System.Windows.ExceptionRoutedEventArgs e)
        {
            // Hide the parent grid so broken thumbnails don't show as empty cells
            if ((sender as System.Windows.Controls.Image)?.Parent is System.Windows.FrameworkElement parent)
            {
                parent.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
    }
}
