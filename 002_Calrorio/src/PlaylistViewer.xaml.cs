/*
 * A WPF user control that plays a package's playlist one item at a time. For each item it shows
 * one panel (video, audio, photo, browser, e-mail, epub/PDF, YouTube or file info), chosen from
 * the item's file extension or its URL. PlayMediaItem is the hub: it resolves the item at
 * m_nMediaIndex to a local path, a swapped \Out\ or \In\ path, or a remote storage address, shows
 * one panel through ShowPanel and hands off to a Show or Play method. Advancing comes back through
 * Player_MediaEnded, the photo countdown, the YouTube message handler and the playlist selection
 * handler, which change m_nMediaIndex and replay, usually inside the slide-and-skew transition.
 * Toolbar, overlay, keyboard and media-key commands meet in RunCommand and HandleCommand.
 * CloseWindows and CleanUp stop the players, blank the WebView2 controls and close the YouTube
 * overlay window, which is static and so shared by every instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System.Windows.Threading;
using EllaFen;
using TelmeTo.ServiceReference;
using TelmeTo;
using System.Diagnostics.Eventing.Reader;
using System.Windows.Documents;
using MessageBox = System.Windows.MessageBox;
using MediaPlayer = EllaFen.MediaPlayer;

namespace Calrorio
{
    public partial class PlaylistViewer : UserControl
    {
        public System.Windows.Controls.Frame PackageFrame;

        /// <summary>
        /// Screen position of the control's top-left corner in device pixels, refreshed by
        /// EstablishBrowserPosition whenever the control's size changes.
        /// </summary>
        private System.Windows.Point BrowserTopLeft = new System.Windows.Point(0, 0);
        /// <summary>
        /// The same corner converted to device-independent units, so at 150% display scaling a
        /// device point of (300, 150) is stored here as (200, 100).
        /// </summary>
        private System.Windows.Point BrowserTargetPoints = new System.Windows.Point(0, 0);

        /// <summary>
        /// Zero-based position of the playing item within m_PlayListReader. PlayMediaItem reads it,
        /// and the navigation handlers, the photo countdown and Player_MediaEnded move it before
        /// replaying. The playlist strip's SelectedIndex is kept equal to it, so the selection
        /// handler can tell a real pick from the echo of its own update.
        /// </summary>
        private int m_nMediaIndex = 0;
        /// <summary>
        /// Photo display length in seconds. StartPhotoTimer counts down from it, so with 6 the
        /// remaining time reads 5, 4, 3, 2, 1, 0 and the playlist moves on at the sixth tick.
        /// </summary>
        private int SecondsToShowPhoto = 6;
        // Animation state flags for playlist fly-out transitions
        private bool _isTransitionAnimating = false;
        /// <summary>
        /// Set by DecrementPlaylist and IncrementPlaylist just before they change the selection, so
        /// a wrap-around step still animates in the direction of the button pressed.
        /// MitarenPlaylist_SelectionChanged reads it and resets it to 0.
        /// </summary>
        private int _transitionDirection = 0; // -1 = backward, 1 = forward, 0 = derived from the selected index
        // Track initialization state for webviews
        private bool _epubWebViewInitialized = false;
        /// <summary>
        /// Together with the epub flag above, this makes the one-time EnsureCoreWebView2Async and
        /// handler registration run once per control. ShowPdf reuses the epub flag because both use
        /// epubWebView. CleanUp, CloseWindows and Unloaded only blank a view whose flag is set.
        /// </summary>
        private bool _youtubeWebViewInitialized = false;
        // YouTube overlay player
        private static YoutubePlayerOverlayWindow m_YoutubeOverlay;


        /// <summary>
        /// One-second countdown for the photo on screen. It is replaced for each photo and set to
        /// null when StopCurrentTimers or Player_MediaEnded stops it.
        /// </summary>
        private DispatcherTimer PhotoTimer;
        /// <summary>
        /// Seconds elapsed for the current photo. StartPhotoTimer resets it to 0, and it is left
        /// alone while paused, so resuming continues from the same second.
        /// </summary>
        private int PhotoTimerSeconds;
        /// <summary>
        /// Pause state of the photo countdown, toggled by btnStopTimer_Click and cleared whenever a
        /// new countdown starts or the timers are stopped.
        /// </summary>
        private bool m_bTimerPaused = false;
        /// <summary>
        /// Drives the audio panel's equalizer bars. At most one runs, because
        /// StartEqualizerAnimation stops the previous one before creating another.
        /// </summary>
        private DispatcherTimer _equalizerTimer;
        /// <summary>
        /// Delays the contact preview by 300 ms after the pointer enters a contact button. The same
        /// instance is reused for every button.
        /// </summary>
        private DispatcherTimer MouseOverTimer = new DispatcherTimer();
        /// <summary>
        /// Structure used by this viewer to know how/what/where to play the media files 
        /// pointed to by the URL passed in the constructor.
        /// </summary>
        public PlayListReader m_PlayListReader { get; set; }
        /// <summary>
        /// Panel used to play and navigate through the items in the list.  It could be 
        /// and audio player, video player, PDF reader, Word document viewer, Powerpoint 
        /// viewer, etc.
        /// </summary>
        private VideoPlayerWindow VideoPlayerWindow;
        /// <summary>
        /// Created anew for each video item; while it is non-null it receives play, pause, stop,
        /// key and command forwarding, and IsPlaying consults it before the audio player.
        /// </summary>
        public MediaPlayer VideoPlayer;
        /// <summary>
        /// Created anew for each audio item and driven the same way as VideoPlayer wherever that
        /// player is null-checked.
        /// </summary>
        public MediaPlayer AudioPlayer;
        /// <summary>
        /// Last inactivity state passed to UserAction, so repeated reports of the same state are
        /// ignored.
        /// </summary>
        bool m_bUserInactive = false;

        /// <summary>
        /// Instance to which the static WndProc forwards media-key play and pause commands.
        /// </summary>
        private static PlaylistViewer _PlaylistViewer;

        /// <summary>
        /// Border reported by the active player's OnUserAction event. UserAction hides it on
        /// inactivity and sets it back to 0.9 opacity on activity.
        /// </summary>
        Border MediaPlayerBorder = null;

        /// <summary>
        /// This overload throws NotSupportedException unconditionally, so no viewer can be built
        /// from a file path through it.
        /// </summary>
        [Obsolete("Use HtmlPlaylistViewer instead. PlaylistViewer is deprecated.")]
        public PlaylistViewer(SlidingFrameWindow slidingframewindow, string strFileToView)
        {
            throw new NotSupportedException(
                "PlaylistViewer is deprecated. Use HtmlPlaylistViewer instead.");
        }

        /// <summary>
        /// This overload also throws NotSupportedException unconditionally, so a package list item
        /// cannot be used to build a viewer through it either.
        /// </summary>
        [Obsolete("Use HtmlPlaylistViewer instead. PlaylistViewer is deprecated.")]
        public PlaylistViewer(SlidingFrameWindow slidingframewindow, SSPackageListItem packagelistitem)
        {
            throw new NotSupportedException(
                "PlaylistViewer is deprecated. Use HtmlPlaylistViewer instead.");
        }

        /// <summary>
        /// Keeps the cached screen coordinates current whenever layout resizes the control.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            EstablishBrowserPosition();
        }

        /// <summary>
        /// PointToScreen and the presentation source both need the control to be shown in a window.
        /// Before that these calls throw, the exception is logged, and the previous coordinates
        /// stay in place.
        /// </summary>
        private void EstablishBrowserPosition()
        {
            try
            {
                BrowserTopLeft = this.PointToScreen(new System.Windows.Point(0.0, 0.0));

                PresentationSource source = PresentationSource.FromVisual(this);
                // The window's device transform maps device pixels to WPF units. At 100% scaling
                // both stored points are equal.
                BrowserTargetPoints = source.CompositionTarget.TransformFromDevice.Transform(BrowserTopLeft);
            }
            catch (System.Exception ex)
            {
                App.LogException(ex, null);
            }
        }

        public string UserID;
        public string PackageID;
        public string NEID;
        public string Viewer;
        private TelmeTo.SSPackageListItem m_PackageListItem;
        public SlidingFrameWindow m_SlidingFrameWindow;
        /// <summary>
        /// Resolves and plays the item at m_nMediaIndex. The name is tried as given or under
        /// PackagePath, then as an .mp4 standing in for a missing .mp3, or else as a remote storage
        /// address, and then with \Out\ and \In\ swapped in its path. An item still missing locally
        /// goes to the browser panel when it has a URL. Otherwise the lowercased extension picks
        /// the panel and the player, and the status reads "playing".
        /// </summary>
        private void PlayMediaItem()
        {
            // Starting an item counts as user activity, so the controls and overlays are visible
            // before playback begins.
            UserAction(false);
            DoubleAnimation Animation = new DoubleAnimation();
            DoubleAnimation anim = new DoubleAnimation();
            // The logo fades from opaque to invisible over five seconds each time an item starts.
            anim.From = 1;
            anim.To = 0;
            anim.Duration = new TimeSpan(0, 0, 5);
            this.Logo.BeginAnimation(OpacityProperty, anim);

            // The playlist strip is only useful with two or more items, so with 0 or 1 item it is
            // collapsed.
            if (m_PlayListReader.ItemCount < 2)
            {
                VeamPlaylist.Visibility = Visibility.Collapsed
;            }
            else
            {
                VeamPlaylist.Visibility = Visibility.Visible;
            }

            // An empty playlist shows the text panel with a placeholder image and stops here,
            // before GetItem would be asked for index 0.
            if (m_PlayListReader.ItemCount == 0)
            {
                Loader.Visibility = Visibility.Collapsed;
                NoAttachmentImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(App.GetImagePath("Text.png")));
                ShowPanel("Text");
                return;
            }

            // An index of -1 is treated as the first item.
            if (m_nMediaIndex == -1)
                m_nMediaIndex = 0;

            PlayListItem item = m_PlayListReader.GetItem(m_nMediaIndex);
            string strFilename = item.FileName;
            // Only a non-empty name with an extension that does not start with "http" goes through
            // the disk lookup. Other items use their URL, or the bare file name when there is no
            // URL.
            if (!string.IsNullOrEmpty(strFilename) && !string.IsNullOrEmpty(Path.GetExtension(strFilename)) && !strFilename.StartsWith("http"))
            {
                if (!Path.IsPathRooted(strFilename))
                {
                    // Relative names are joined to the package folder with a backslash, so
                    // "clip.mp4" under package path P becomes "P\clip.mp4".
                    strFilename = m_PlayListReader.PackagePath + "\\" + item.FileName;
                }

                if (!System.IO.File.Exists(strFilename))
                {

                    // Inside the missing-file branch, only a .mp3 gets the .mp4 substitution. A
                    // missing file of any other type is mapped to a remote storage address built
                    // from the owner and package IDs.
                    if (!System.IO.File.Exists(strFilename) && Path.GetExtension(strFilename) == ".mp3")
                    {
                        // handle where we requested to play an mp3, but only the mp4 exists...server only creates an mp3 if there was none on client
                        var strMP4Filename = Path.ChangeExtension(strFilename, ".mp4");
                        // For example, a missing "P\talk.mp3" becomes "P\talk.mp4" when that file
                        // exists. Otherwise the missing .mp3 path stays, and the later checks
                        // decide.
                        if (File.Exists(strMP4Filename))
                        {
                            // if there is an mp4 in this path, we should play that instead of trying to play the non-existant mp3
                            strFilename = strMP4Filename;
                        }
                    }
                    else
                    {
                        // file does not exist on disk, try to get from server
                        strFilename = "https://storage.example/" + m_PackageListItem.OwnerID + "/playlists/" + this.m_PackageListItem.PackageID + "/" + item.FileName;
                    } 
                }

            }
            else if (item.URL != null)
            {
                strFilename = item.URL;
            }
            else
            {
                strFilename = item.FileName;
            }

            //YouTube link button
            if ((item.URL != null) && (item.URL.Contains("youtube")))
            {
                YoutubeLink.Text = item.URL;
                YoutubeButton.Visibility = Visibility.Visible;
            }
            else
            {
                YoutubeButton.Visibility = Visibility.Collapsed;
            }

            // Keeps the list selection on the playing item. Because m_nMediaIndex already matches,
            // MitarenPlaylist_SelectionChanged ignores the event this raises.
            VeamPlaylist.SelectedIndex = m_nMediaIndex;
            UpdateItemCounter();

            // A leftover YouTube overlay is hidden and its handlers detached before Close. This
            // stops its Closed event from reaching YoutubeOverlay_Closed and closing the whole
            // viewer while items change.
            if (m_YoutubeOverlay != null)
            {
                m_YoutubeOverlay.Visibility = Visibility.Collapsed;
                m_YoutubeOverlay.OverlayEvent -= YoutubeOverlay_OverlayEvent;
                m_YoutubeOverlay.ButtonClick -= new YoutubePlayerOverlayWindow.ButtonClickDelegate(Overlay_ButtonClick);
                m_YoutubeOverlay.Closed -= YoutubeOverlay_Closed;
                m_YoutubeOverlay.SelectionChanged -= MitarenPlaylist_SelectionChanged;
                m_YoutubeOverlay.Close();
                m_YoutubeOverlay = null;
            }

            // Handle case where filename has path that doesn't exist - check for /Out/ vs /In/ swap
            if (Path.IsPathRooted(strFilename) && !System.IO.File.Exists(strFilename))
            {
                string strAlternativePath = null;
                string strOutPath = @"\Out\";
                string strInPath = @"\In\";

                // IndexOf > 0 requires the segment to appear after the start of the string. For
                // example, "D:\pkgs\Out\42\a.mp4" is tried as "D:\pkgs\In\42\a.mp4". When a path
                // holds both segments, the result of the second test is the one tried.
                if (strFilename.IndexOf(strOutPath) > 0)
                {
                    // Try replacing \Out\ with \In\
                    strAlternativePath = strFilename.Replace(strOutPath, strInPath);
                }
                if (strFilename.IndexOf(strInPath) > 0)
                {
                    // Try replacing \In\ with \Out\
                    strAlternativePath = strFilename.Replace(strInPath, strOutPath);
                }

                // The swapped path is used only if that file exists; otherwise the original
                // missing path is kept.
                if (!string.IsNullOrEmpty(strAlternativePath) && System.IO.File.Exists(strAlternativePath))
                {
                    // Alternative path exists, use it
                    strFilename = strAlternativePath;
                }
            }

            // Still missing here: an item with a URL shows the browser panel. One without a URL
            // becomes a remote address when package info exists; otherwise the status shows the
            // name with "not found" and every panel is hidden.
            if (!System.IO.File.Exists(strFilename))
            {
                // These file types can also be a URL or downloaded item
                if (!String.IsNullOrEmpty(item.URL))
                {
                    txtUrl.Text = item.URL;
                    txtDescription.Text = item.Description;
                    ShowPanel("Browser");
                    // The URL item is rendered one second later from a one-shot DispatcherTimer.
                    // The method returns immediately, skipping the extension switch.
                    var TheTimer = new DispatcherTimer();
                    TheTimer.Interval = new TimeSpan(0, 0, 1);
                    TheTimer.Tick += (sender, e) =>
                    {
                        try
                        {
                            // The loop body runs at most once because of the break. It acts as a
                            // check that the hosting frame window is still loaded when the timer
                            // fires, and skips the display if it is not.
                            while (m_SlidingFrameWindow.IsLoaded)
                            {
                                // URLs that yield a video id play in the embedded YouTube panel.
                                // Others show a thumbnail, description and link in the browser
                                // panel.
                                string youTubeVideoId = ExtractYoutubeVideoId(item);
                                if (!string.IsNullOrEmpty(youTubeVideoId))
                                {
                                    ShowYoutube(youTubeVideoId);


                                }
                                else
                                {

                                    ShowUrl(item);
                                    m_SlidingFrameWindow.StatusText = "playing";
                                    DonePanel.Visibility = Visibility.Collapsed;
                                }
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure is shown in the status line and logged. The loader is
                            // still hidden and the timer stopped, so the tick runs only once.
                            txtStatus.Text = ex.Message;
                            App.LogException(ex, "PlaylistViewer:PlayMediaItem");
                        }
                        //hide loader animation
                        Loader.Visibility = Visibility.Collapsed;
                        TheTimer.Stop();
                    };
                    TheTimer.Start();
                    return;
                }
                else
                {
                    Loader.Visibility = Visibility.Collapsed;

                    // FileInfo is used only for its Name. For example, "sub\a b.pdf" gives "a
                    // b.pdf", which is escaped as "a%20b.pdf" in the address.
                    FileInfo fiFile = new FileInfo(item.FileName);

                    if (m_PackageListItem != null)
                    {
                        // not found... try downloading from server
                        strFilename = "http://storage.example/" + m_PackageListItem.OwnerID + "/playlists/" + m_PackageListItem.PackageID + "/" + Uri.EscapeDataString(fiFile.Name);
                    }
                    else
                    {
                        txtStatus.Text = fiFile.Name + " not found";
                        ShowPanel("");
                        return;
                    }
                }
            }

            // Clears every panel before the switch picks the one to show, and starts fading the
            // thumbnail overlay.
            ShowPanel("");
            FadeOutThumbnailURL();

            // Lowercasing lets ".MP4" and ".mp4" take the same case. Path.GetExtension returns the
            // dot together with the extension, and a name without one falls to the default case.
            String extension = Path.GetExtension(strFilename).ToLower();
            switch (extension)
            {
                case ".wmv":
                case ".mp4":
                case ".mpg":
                case ".avi":
                case ".flv":
                case ".mkv":
                case ".mov":
                case ".m4v":
                case ".mts":
                case ".mpeg":
                case ".webm":
                case ".ts":
                    // All of these video formats go through the embedded MediaPlayer created by
                    // PlayVideo.
                    ShowPanel("Video");
                    PlayVideo(strFilename);
                    break;
                case ".wma":
                case ".mp3":
                case ".m4a":
                case ".wav":
                case ".aac":
                case ".ogg":
                case ".flac":
                    ShowPanel("Audio");
                    PlayAudio(strFilename);
                    break;
                // A local HTML file goes to the app's online viewer. A remote one only sets up the
                // open button through ShowFile. Both leave every panel hidden.
                case ".htm":
                case ".html":
                    //if set to download as a URL, go to site rather than try loading from server...
                    if (File.Exists(strFilename))
                    {
                        ShowHTML(strFilename);
                    }
                    else
                    {
                        ShowFile(item.URL ?? strFilename);
                    }
                    HideAllPanels();
                    break;
                case ".bmp":
                case ".jpg":
                case ".gif":
                case ".tif":
                case ".png":
                case ".ico":
                case ".webp":
                case ".jpeg":
                case ".tiff":
                    ShowPanel("Photos");
                    ShowPhoto(strFilename);
                    break;
                // Plays the embedded YouTube panel when ExtractYoutubeVideoId returns an id, and
                // only logs otherwise, leaving the panels hidden.
                case "youtube":
                    //check that data item of type YouTube has a Youtube Video ID in DownloadURL property...
                    var youtubeVideoId = ExtractYoutubeVideoId(item);
                    if (!string.IsNullOrEmpty(youtubeVideoId))
                    {
                        ShowYoutube(youtubeVideoId);
                    }
                    else
                    {
                        App.LogEntry("youtube", "case youtube: could not extract video ID");
                    }

                    break;
                // Shows the item's URL in a message box through ShowReferencedVeam.
                case "veam":
                    ShowReferencedVeam(item.URL);

                    break;

                // E-mail messages are parsed from the package folder by ShowEmail, which selects
                // its own panel.
                case ".eml":
                    ShowEmail(item);
                    break;
                // Epub and PDF share the Epub panel and its WebView2 control.
                case ".epub":
                    ShowPanel("Epub");
                    ShowEpub(strFilename);
                    break;
                case ".pdf":
                    ShowPanel("Epub");
                    ShowPdf(strFilename);
                    break;
                // Local files of other types get the file-info panel, where blocked extensions
                // lose the open button. Non-local items get an open button bound to the URL or
                // address, the item's thumbnail, and the browser panel.
                default:
                    if (File.Exists(strFilename))
                    {
                        if (PlaylistBlockedExtensions.Contains(extension))
                        {
                            // Known dangerous executable — show info panel with blocked warning
                            ShowFileInfo(strFilename, isBlocked: true);
                        }
                        else
                        {
                            // Show file info panel with Open in Windows button
                            ShowFileInfo(strFilename, isBlocked: false);
                        }
                    }
                    else
                    {
                        ShowFile(item.URL ?? strFilename);
                        HideAllPanels();

                        //set the image URL
                        txtUrl.Text = item.URL;

                        // A null ThumbnailURL, or one that is not an absolute URI, makes the Uri
                        // constructor throw. The exception is swallowed and the previous thumbnail
                        // stays.
                        try
                        {
                            Thumbnail.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(item.ThumbnailURL));
                        }
                        catch (Exception ex)
                        {
                        }
                        ShowPanel("Browser");
                    }
                    break;
            }

            // Reached after every switch case, including those whose work finishes asynchronously,
            // so "playing" is shown as soon as playback has been requested.
            m_SlidingFrameWindow.StatusText = "playing";
            DonePanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Fills the browser panel for a link item. The thumbnail is attempted and silently left
        /// unchanged if ThumbnailURL cannot be made into a Uri.
        /// </summary>
        private void ShowUrl(PlayListItem item)
        {
            Thumbnail.Visibility = Visibility.Visible;
            try
            {
                Thumbnail.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(item.ThumbnailURL));
            }
            catch (Exception ex)
            {
            }

            txtDescription.Text = item.Description;
            //set the image URL
            txtUrl.Text = item.URL;

            ShowPanel("Browser");
        }

        /// <summary>
        /// Loads the .eml file with MimeKit, takes its HTML body and renders it in emailWebView
        /// using the shared WebView2 environment. A message without an HTML part renders as an
        /// empty page. Parse or WebView2 failures are logged, and the e-mail panel stays shown but
        /// empty.
        /// </summary>
        private async void ShowEmail(PlayListItem item)
        {
            ShowPanel("Email");

            try
            {
                string strEmailPath = item.FileName;
                // Relative names are resolved under PackagePath, the same rule PlayMediaItem uses.
                if (!Path.IsPathRooted(strEmailPath))
                {
                    strEmailPath = m_PlayListReader.PackagePath + "\\" + item.FileName;
                }
                // Load email content directly in the WebView2 control
                var message = MimeKit.MimeMessage.Load(strEmailPath);
                string htmlBody = message.GetTextBody(MimeKit.Text.TextFormat.Html);

                var environment = await EllaFen.WebView2EnvironmentHelper.GetSharedEnvironmentAsync();
                await emailWebView.EnsureCoreWebView2Async(environment);
                emailWebView.NavigateToString(htmlBody ?? string.Empty);
            }
            catch (Exception ex)
            {
                App.LogException(ex, "PlaylistViewer:ShowEmail");
            }
        }

        /// <summary>
        /// Prefers DownloadURL: a YouTube address there gives its parsed id, and any other
        /// non-empty value is returned whole, as if it were already an id. Only when DownloadURL is
        /// empty does the item URL go through SSYoutubeExtractor. Returns null when both fields are
        /// empty.
        /// </summary>
        private string ExtractYoutubeVideoId(PlayListItem item)
        {
            string youTubeVideoId = null;

            if (!string.IsNullOrEmpty(item.DownloadURL))
            {
                youTubeVideoId = YoutubeURLParser.GetYoutubeIDFromURL(item.DownloadURL);
                if (string.IsNullOrEmpty(youTubeVideoId))
                {
                    youTubeVideoId = item.DownloadURL; // May already be a raw video ID
                }
            }

            // Fallback: DownloadURL was empty — parse from URL
            if (string.IsNullOrEmpty(youTubeVideoId) && !string.IsNullOrEmpty(item.URL))
            {
                var extractor = new SSYoutubeExtractor(item.URL, null);
                youTubeVideoId = extractor.YouTubeVideoID;
            }

            // Logs both inputs and the chosen id under the youtube category, writing "null" for
            // missing values.
            App.LogEntry("youtube", $"ExtractYoutubeVideoId: DownloadURL='{item.DownloadURL ?? "null"}' URL='{item.URL ?? "null"}' → videoId='{youTubeVideoId ?? "null"}'");
            return youTubeVideoId;
        }

        /// <summary>
        /// Shows the YouTube panel and points youtubeWebView at the player template page for the
        /// id, then builds a fresh overlay window with transport controls. The first call also
        /// creates the WebView2 core and attaches message, navigation, full-screen and new-window
        /// handlers. The flag stops later calls from attaching them again, which would run every
        /// handler twice per event.
        /// </summary>
        private async void ShowYoutube(string videoId)
        {
            App.LogEntry("youtube", $"ShowYoutube: videoId='{videoId}'");
            ShowPanel("YouTube");
            try
            {
                if (!_youtubeWebViewInitialized)
                {
                    App.LogEntry("youtube", "ShowYoutube: Initializing WebView2...");
                    var environment = await EllaFen.WebView2EnvironmentHelper.GetSharedEnvironmentAsync();
                    await youtubeWebView.EnsureCoreWebView2Async(environment);

                    // Register for messages from YouTube player via HTML
                    youtubeWebView.CoreWebView2.WebMessageReceived += YoutubeWebView_WebMessageReceived;
                    youtubeWebView.NavigationCompleted += YoutubeWebView_NavigationCompleted;
                    // Full-screen requests inside the page are undone immediately by script, so
                    // the video stays inside the panel.
                    youtubeWebView.CoreWebView2.ContainsFullScreenElementChanged += (s, args) =>
                    {
                        if (youtubeWebView.CoreWebView2.ContainsFullScreenElement)
                        {
                            youtubeWebView.CoreWebView2.ExecuteScriptAsync("document.exitFullscreen && document.exitFullscreen();");
                        }
                    };
                    // Pop-up windows are cancelled and their address handed to App.NavigateURL
                    // instead, so links open through the app rather than in a new WebView2 window.
                    youtubeWebView.CoreWebView2.NewWindowRequested += (s, args) =>
                    {
                        args.Handled = true;
                        if (!string.IsNullOrEmpty(args.Uri))
                        {
                            App.NavigateURL(args.Uri, "", false);
                        }
                    };

                    _youtubeWebViewInitialized = true;
                    App.LogEntry("youtube", "ShowYoutube: WebView2 initialized OK");
                }

                // Load the YouTube player HTML page
                var url = YoutubeURLParser.GetHTMLTemplatePath($"youtubeplayertemplate.aspx?videoid={videoId}");
                App.LogEntry("youtube", $"ShowYoutube: Navigating to {url}");
                // The id travels as the videoid query value of the template page's address from
                // GetHTMLTemplatePath.
                youtubeWebView.Source = new Uri(url);

                // Show overlay with play/pause, next/prev controls
                InitYoutubeOverlay();
            }
            catch (Exception ex)
            {
                App.LogEntry("youtube", $"ShowYoutube ERROR: {ex.Message}");
                App.LogException(ex, "PlaylistViewer:ShowYoutube");
            }
        }

        /// <summary>
        /// Replaces any existing overlay with a new one placed over the sliding frame window. The
        /// new overlay is seeded with the package, the playlist items and the data contexts of the
        /// next and previous package buttons. Old handlers are removed before Close, so the old
        /// window's Closed event cannot close the viewer. Errors are logged and not rethrown, so
        /// YouTube playback continues without controls.
        /// </summary>
        private void InitYoutubeOverlay()
        {
            try
            {
                if (m_YoutubeOverlay != null)
                {
                    m_YoutubeOverlay.OverlayEvent -= YoutubeOverlay_OverlayEvent;
                    m_YoutubeOverlay.ButtonClick -= Overlay_ButtonClick;
                    m_YoutubeOverlay.Closed -= YoutubeOverlay_Closed;
                    m_YoutubeOverlay.SelectionChanged -= MitarenPlaylist_SelectionChanged;
                    m_YoutubeOverlay.Close();
                    m_YoutubeOverlay = null;
                }

                m_YoutubeOverlay = new YoutubePlayerOverlayWindow();
                m_YoutubeOverlay.SetWindowToOverlay(m_SlidingFrameWindow);
                m_YoutubeOverlay.SetData(
                    m_PackageListItem,
                    m_PlayListReader.PlayListItems,
                    btnNext.DataContext,
                    btnPrevious.DataContext);
                m_YoutubeOverlay.OverlayEvent += YoutubeOverlay_OverlayEvent;
                m_YoutubeOverlay.ButtonClick += Overlay_ButtonClick;
                m_YoutubeOverlay.Closed += YoutubeOverlay_Closed;
                m_YoutubeOverlay.SelectionChanged += MitarenPlaylist_SelectionChanged;
                m_YoutubeOverlay.Visibility = Visibility.Visible;
                App.LogEntry("youtube", "InitYoutubeOverlay: overlay created");
            }
            catch (Exception ex)
            {
                App.LogEntry("youtube", $"InitYoutubeOverlay error: {ex.Message}");
            }
        }

        /// <summary>
        /// Runs after each navigation of youtubeWebView, and a failed navigation gets no script. On
        /// success, a throttled mousemove reporter is injected so that pointer motion inside the
        /// page reaches the overlay through WebMessageReceived.
        /// </summary>
        private async void YoutubeWebView_NavigationCompleted(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs e)
        {
            App.LogEntry("youtube", $"YoutubeWebView_NavigationCompleted: IsSuccess={e.IsSuccess} HttpStatusCode={e.HttpStatusCode} Source={youtubeWebView.Source?.ToString()}");

            if (!e.IsSuccess)
            {
                return;
            }

            // The injected script posts at most one message per 500 ms. For example, moves at 0,
            // 200 and 700 ms after the first post send messages at 0 and 700 ms only.
            try
            {
                // Only inject mousemove detection — player state arrives through the page's own postMessage
                await youtubeWebView.CoreWebView2.ExecuteScriptAsync(@"
                    (function() {
                        var last = 0;
                        document.addEventListener('mousemove', function() {
                            var now = Date.now();
                            if (now - last > 500) {
                                last = now;
                                window.chrome.webview.postMessage(JSON.stringify({ type: 'mousemove' }));
                            }
                        });
                    })();
                ");
            }
            catch (Exception ex)
            {
                App.LogEntry("youtube", $"YoutubeWebView script injection error: {ex.Message}");
            }
        }

        /// <summary>
        /// Decodes page messages by substring search on the raw JSON text. State names are tested
        /// in a fixed order (ended, playing, paused, unstarted, buffering) and the first match
        /// wins, so "\"youtubeState:paused\"" yields paused. A recognised state is forwarded to the
        /// overlay, and "ended" also advances the playlist as if local media had ended. Messages
        /// mentioning neither youtubeState nor mousemove are ignored.
        /// </summary>
        private void YoutubeWebView_WebMessageReceived(object sender, Microsoft.Web.WebView2.Core.CoreWebView2WebMessageReceivedEventArgs e)
        {
            try
            {
                string message = e.WebMessageAsJson;
                if (string.IsNullOrEmpty(message))
                    return;

                App.LogEntry("youtube", $"YoutubeWebView message: {message}");

                // postMessage strings arrive as quoted JSON: "youtubeState:2"
                if (message.Contains("youtubeState"))
                {
                    string state = null;
                    if (message.Contains("ended")) state = "ended";
                    else if (message.Contains("playing")) state = "playing";
                    else if (message.Contains("paused")) state = "paused";
                    else if (message.Contains("unstarted")) state = "unstarted";
                    else if (message.Contains("buffering")) state = "buffering";

                    if (state != null)
                    {
                        App.LogEntry("youtube", $"YouTube state: {state}");
                        // Update overlay button state
                        if (m_YoutubeOverlay != null)
                            m_YoutubeOverlay.HandleAction("onStateChange", state);
                        // YT.PlayerState.ENDED = 0 — handle next video
                        if (state == "ended")
                            Player_MediaEnded(null, null);
                    }
                }
                else if (message.Contains("mousemove"))
                {
                    if (m_YoutubeOverlay != null)
                        m_YoutubeOverlay.HandleAction("MouseMove", null);
                }
            }
            catch (Exception ex)
            {
                App.LogException(ex, "PlaylistViewer:YoutubeWebView_WebMessageReceived");
            }
        }

        /// <summary>
        /// Loads the epub.js viewer page into epubWebView, waits for that navigation to finish,
        /// then reads the whole file and passes it as base64 to loadEpub. A failed viewer
        /// navigation stops before the file is read. Any exception ends the load without being
        /// logged.
        /// </summary>
        private async void ShowEpub(string filePath)
        {
            try
            {
                if (!_epubWebViewInitialized)
                {
                    var environment = await EllaFen.WebView2EnvironmentHelper.GetSharedEnvironmentAsync();
                    await epubWebView.EnsureCoreWebView2Async(environment);
                    _epubWebViewInitialized = true;
                }

                // Initialize epub.js viewer
                string viewerHtml = EpubViewerHelper.GetViewerHtml();
                epubWebView.NavigateToString(viewerHtml);

                // Wait for epub.js to initialize before loading content
                var tcs = new TaskCompletionSource<bool>();
                // The handler removes itself on first use, so it answers only this navigation and
                // is not left attached to the control that ShowPdf also uses.
                EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs> onNavigationCompleted = null;
                onNavigationCompleted = (s, args) =>
                {
                    epubWebView.NavigationCompleted -= onNavigationCompleted;
                    tcs.TrySetResult(args.IsSuccess);
                };
                epubWebView.NavigationCompleted += onNavigationCompleted;

                if (!await tcs.Task)
                    return;

                // Load the epub content
                byte[] fileData = System.IO.File.ReadAllBytes(filePath);
                // Base64 contains only letters, digits, "+", "/" and "=", so it can sit inside a
                // single-quoted script string without escaping. Up to 524,288 characters (512 ×
                // 1024) are sent in one call.
                string base64 = System.Convert.ToBase64String(fileData);

                // Send to epub.js for rendering
                if (base64.Length <= 512 * 1024)
                {
                    await epubWebView.ExecuteScriptAsync($"loadEpub('{base64}')");
                }
                else
                {
                    // For large files, send in chunks
                    await epubWebView.ExecuteScriptAsync("window._epubChunks = ''");
                    // Larger payloads are appended to window._epubChunks in slices of this size.
                    // For example, 1,200,000 characters go as 524,288, 524,288 and 151,424 before
                    // loadEpub runs on the joined string, which is then deleted.
                    const int chunkSize = 512 * 1024;
                    int pos = 0;
                    while (pos < base64.Length)
                    {
                        // Math.Min trims the last slice to what remains, so Substring never reads
                        // past the end even though pos advances by a full chunk.
                        string chunk = base64.Substring(pos, Math.Min(chunkSize, base64.Length - pos));
                        await epubWebView.ExecuteScriptAsync($"window._epubChunks += '{chunk}'");
                        pos += chunkSize;
                    }
                    await epubWebView.ExecuteScriptAsync("loadEpub(window._epubChunks); delete window._epubChunks;");
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// If the user closes the overlay while it is still shown, the whole viewer closes. A
        /// hidden overlay, such as after the playlist has ended, closes quietly.
        /// </summary>
        private void YoutubeOverlay_Closed(object sender, EventArgs e)
        {
            if (m_YoutubeOverlay.Visibility == Visibility.Visible)
            {
                CloseWindows();
            }
        }

        /// <summary>
        /// A "close" action from the YouTube browser page (compared case-insensitively) closes the
        /// viewer. Any other action is passed to the overlay if one exists.
        /// </summary>
        private void YouTubeBrowserWindow_BrowserAction(BrowserPage page, string strAction, object param)
        {
            if (strAction.ToLower() == "close")
            {
                CloseWindows();
            }
            else
            {
                if (m_YoutubeOverlay != null)
                    m_YoutubeOverlay.HandleAction(strAction, param);
            }
        }

        public delegate void OverlayEventHandler(string strEvent);
        public event OverlayEventHandler OverlayEvent;
        /// <summary>
        /// Runs the command locally first, then re-raises it to OverlayEvent subscribers with only
        /// the string; param is not passed on.
        /// </summary>
        public void OnOverlayEvent(string strEvent, object param)
        {
            RunCommand(strEvent);
            if (OverlayEvent != null)
                OverlayEvent(strEvent);
        }

        /// <summary>
        /// Overlay buttons map to package navigation: "next" and "prev" move to another package
        /// rather than another playlist item, and "btnClose" closes the viewer. Matching is
        /// case-sensitive, and other commands are ignored.
        /// </summary>
        private void Overlay_ButtonClick(string strCommand, object data)
        {
            if (strCommand == "next")
            {
                btnNext_Click(data, null);
            }
            else if (strCommand == "prev")
            {
                btnPrevious_Click(data, null);
            }
            else if (strCommand == "btnClose")
            {
                CloseWindows();
            }
        }

        /// <summary>
        /// Overlay toolbar events, matched case-insensitively: cast sends the package to the app's
        /// cast routine, share opens a forward response, and closepreview advances as if the
        /// current media had ended.
        /// </summary>
        private void YoutubeOverlay_OverlayEvent(string strEvent, object param)
        {
            switch (strEvent.ToLower())
            {
                case "cast":
                    App.CastPackage(PackageListItem);
                    break;
                case "share":
                    Respond("Forward");
                    break;
                case "closepreview":
                    Player_MediaEnded(null, null);
                    break;
            }
        }

        /// <summary>
        /// Only the exact state "close" closes the viewer.
        /// </summary>
        private void YouTubeBrowserWindow_StateChanged(string strState)
        {
            if (strState == "close")
            {
                CloseWindows();
            }
        }

        /// <summary>
        /// Sometimes, the thumbnail URL is set to a blob storage URL that requires
        /// short term shared access signiture and will result in an expired image
        /// link. This function can be used to regenerate the URL so that the image
        /// can be retreived.
        /// </summary>
        /// <param name="strURL"></param>
        /// <returns></returns>
        private string RenewDownloadURL(string strURL)
        {
            return strURL;
        }

        private void Animate(bool bLoading)
        {
        }

        /// <summary>
        /// Loads the image from a rooted path or absolute URI and starts the countdown that
        /// advances after SecondsToShowPhoto seconds. A string that is neither makes the Uri
        /// constructor throw to the caller.
        /// </summary>
        private void ShowPhoto(string strFilename)
        {
            ImageViewer.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(strFilename));
            ImageViewer.Visibility = Visibility.Visible;

            StartPhotoTimer();
        }

        /// <summary>
        /// Restarts the countdown from zero and shows the pause button. Any running timer is
        /// stopped before being replaced, so two countdowns cannot both advance the playlist.
        /// </summary>
        private void StartPhotoTimer()
        {
            PhotoTimerSeconds = 0;
            m_bTimerPaused = false;
            btnStopTimer.Visibility = Visibility.Visible;
            btnStopTimerIcon.Text = "⏸";
            if (PhotoTimer != null) PhotoTimer.Stop();

            PhotoTimer = new DispatcherTimer();
            PhotoTimer.Interval = new TimeSpan(0, 0, 1);
            PhotoTimer.Tick += (sender, e) =>
            {
                PhotoTimerSeconds += 1;
                // With SecondsToShowPhoto at 6, the ticks show 5, 4, 3, 2, 1 and then 0, at which
                // point the photo is done.
                int remaining = SecondsToShowPhoto - PhotoTimerSeconds;
                txtItemTimer.Text = remaining.ToString();
                PhotoTimerText.Text = remaining.ToString();
                PhotoTimerText.Visibility = Visibility.Visible;
                if (remaining < 1)
                {
                    if (PhotoTimer != null)
                        PhotoTimer.Stop();
                    txtItemTimer.Text = "";
                    btnStopTimer.Visibility = Visibility.Collapsed;
                    // On the last item the playlist does not advance. Instead "ended" is broadcast
                    // and the navigation buttons return to full opacity.
                    if (m_nMediaIndex >= m_PlayListReader.ItemCount - 1)
                    {
                        // Last item — end of the playlist
                        HandleCommand("ended");
                        NextPrevButtonsPanel.Opacity = 1.0;
                    }
                    else
                    {
                        Player_MediaEnded(null, null);
                    }
                }
            };
            PhotoTimer.Start();
        }

        /// <summary>
        /// Refreshes the "N of M" counter, the previous-item button and the description line; index
        /// 2 of 7 items reads "3 of 7". The counter shows only with more than one item, the
        /// previous button only after the first item, and the countdown text is cleared. A missing
        /// or empty playlist hides the counter and the description.
        /// </summary>
        private void UpdateItemCounter()
        {
            if (m_PlayListReader == null || m_PlayListReader.ItemCount == 0)
            {
                ItemCounterPanel.Visibility = Visibility.Collapsed;
                txtItemDescription.Visibility = Visibility.Collapsed;
                return;
            }
            txtItemCounter.Text = (m_nMediaIndex + 1).ToString() + " of " + m_PlayListReader.ItemCount.ToString();
            ItemCounterPanel.Visibility = m_PlayListReader.ItemCount > 1 ? Visibility.Visible : Visibility.Collapsed;
            btnPrevItem.Visibility = m_nMediaIndex > 0 ? Visibility.Visible : Visibility.Collapsed;

            PlayListItem item = m_PlayListReader.GetItem(m_nMediaIndex);
            if (!string.IsNullOrEmpty(item.Description))
            {
                txtItemDescription.Text = item.Description;
                txtItemDescription.Visibility = Visibility.Visible;
            }
            else
            {
                txtItemDescription.Visibility = Visibility.Collapsed;
            }
            txtItemTimer.Text = "";
            btnStopTimer.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Steps back one item inside the package, stopping any photo countdown first. On the first
        /// item it does nothing.
        /// </summary>
        private void btnPrevItem_Click(object sender, RoutedEventArgs e)
        {
            if (m_nMediaIndex > 0)
            {
                StopCurrentTimers();
                m_nMediaIndex--;
                PlayMediaItem();
            }
        }

        /// <summary>
        /// Steps forward one item. On the last item it moves to the next package through
        /// btnNext_Click instead. Timers are stopped in both cases.
        /// </summary>
        private void btnNextItem_Click(object sender, RoutedEventArgs e)
        {
            StopCurrentTimers();
            if (m_nMediaIndex < m_PlayListReader.ItemCount - 1)
            {
                m_nMediaIndex++;
                PlayMediaItem();
            }
            else
            {
                // Last item — move on to the next package
                btnNext_Click(sender, e);
            }
        }

        /// <summary>
        /// Toggles the photo countdown. Stopping the timer keeps PhotoTimerSeconds, so resuming
        /// continues the same countdown. The icon shows the action the next click will take.
        /// </summary>
        private void btnStopTimer_Click(object sender, RoutedEventArgs e)
        {
            if (m_bTimerPaused)
            {
                // Resume
                if (PhotoTimer != null) PhotoTimer.Start();
                m_bTimerPaused = false;
                btnStopTimerIcon.Text = "⏸";
            }
            else
            {
                // Pause
                if (PhotoTimer != null) PhotoTimer.Stop();
                m_bTimerPaused = true;
                btnStopTimerIcon.Text = "▶";
            }
        }

        /// <summary>
        /// Stops and discards the photo countdown and resets its text, button and pause flag. This
        /// is the same reset Player_MediaEnded performs.
        /// </summary>
        private void StopCurrentTimers()
        {
            if (PhotoTimer != null) { PhotoTimer.Stop(); PhotoTimerText.Visibility = Visibility.Collapsed; PhotoTimer = null; }
            txtItemTimer.Text = "";
            btnStopTimer.Visibility = Visibility.Collapsed;
            m_bTimerPaused = false;
        }

        /// <summary>
        /// Labels the open button with the last path segment and stores the full string in its Tag
        /// for btnDownloadFile_Click. The backslash split runs first and the slash split can
        /// override it: "C:\docs\report.pdf" gives "report.pdf", and "dir/sub/file.pdf" gives
        /// "file.pdf". A separator at position 0 is not used as a split point.
        /// </summary>
        private void ShowFile(string strFilename)
        {
            string strFile = strFilename;
            int index = strFilename.LastIndexOf("\\");
            if (index > 0)
            {
                strFile = strFilename.Substring(index + 1);
            }
            index = strFilename.LastIndexOf("/");
            if (index > 0)
            {
                strFile = strFilename.Substring(index + 1);
            }
            string strDownloadTitle = "open " + strFile;
            DownloadButtonText.Text = strDownloadTitle;
            btnDownloadFile.Tag = strFilename;
        }

        private async void ShowPdf(string filePath)
        {
            try
            {
                // Load PDF directly in WebView2 using file:// protocol
                if (!_epubWebViewInitialized)
                {
                    var environment = await EllaFen.WebView2EnvironmentHelper.GetSharedEnvironmentAsync();
                    await epubWebView.EnsureCoreWebView2Async(environment);
                    _epubWebViewInitialized = true;
                }
                epubWebView.CoreWebView2.Navigate("file:///" + filePath.Replace('\\', '/'));
            }
            catch (Exception ex)
            {
                App.LogException(ex, "PlaylistViewer:ShowPdf");
            }
        }

        // Known dangerous executable extensions — shown with blocked warning instead of Open button
        private static readonly HashSet<string> PlaylistBlockedExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".exe", ".com", ".dll", ".bat", ".cmd", ".msi", ".msp", ".scr", ".pif",
            ".vbs", ".vbe", ".js", ".jse", ".wsf", ".wsh", ".ps1", ".sys", ".drv",
            ".cpl", ".ocx", ".inf", ".reg"
        };

        /// <summary>
        /// Display names for the file-info panel, matched case-insensitively. Extensions not listed
        /// get a name built from the extension itself in ShowFileInfo.
        /// </summary>
        private static readonly Dictionary<string, string> FileTypeDescriptions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".pdf",  "PDF Document"          },
            { ".doc",  "Word Document"          },
            { ".docx", "Word Document"          },
            { ".xls",  "Spreadsheet"            },
            { ".xlsx", "Spreadsheet"            },
            { ".ppt",  "Presentation"           },
            { ".pptx", "Presentation"           },
            { ".zip",  "ZIP Archive"            },
            { ".rar",  "RAR Archive"            },
            { ".7z",   "7-Zip Archive"          },
            { ".tar",  "TAR Archive"            },
            { ".gz",   "GZip Archive"           },
            { ".txt",  "Text File"              },
            { ".csv",  "CSV File"               },
            { ".xml",  "XML File"               },
            { ".json", "JSON File"              },
            { ".exe",  "Executable"             },
            { ".msi",  "Installer"              },
            { ".bat",  "Batch Script"           },
            { ".cmd",  "Command Script"         },
            { ".ps1",  "PowerShell Script"      },
            { ".dll",  "System Library"         },
            { ".sys",  "System File"            },
            { ".iso",  "Disc Image"             },
        };

        /// <summary>
        /// Fills the file-info panel with name, type and size. Blocked files get a warning and no
        /// open button. Others get an "Open with Windows" button carrying the path in its Tag, plus
        /// a security note. A FileInfo or I/O failure is logged and can leave the panel partly
        /// filled.
        /// </summary>
        private void ShowFileInfo(string filePath, bool isBlocked)
        {
            ShowPanel("Files");
            try
            {
                FileInfo fi = new FileInfo(filePath);
                string ext = fi.Extension.ToLower();

                // Unlisted types are named from the extension, so ".xyz" becomes "XYZ File".
                if (!FileTypeDescriptions.TryGetValue(ext, out string typeDescription))
                    typeDescription = ext.TrimStart('.').ToUpper() + " File";

                string sizeText;
                // Size uses 1024-based thresholds with one decimal: 900 gives "900 bytes", 1,536
                // gives "1.5 KB" and 3,145,728 gives "3.0 MB". The decimal separator follows the
                // current culture.
                if (fi.Length < 1024)
                    sizeText = fi.Length + " bytes";
                else if (fi.Length < 1048576)
                    sizeText = (fi.Length / 1024.0).ToString("F1") + " KB";
                else
                    sizeText = (fi.Length / 1048576.0).ToString("F1") + " MB";

                txtFileInfoName.Text = fi.Name;
                txtFileInfoType.Text = typeDescription + " (" + ext + ")";
                txtFileInfoSize.Text = sizeText;

                if (isBlocked)
                {
                    btnDownloadFile.Visibility = Visibility.Collapsed;
                    txtFileBlockedWarning.Visibility = Visibility.Visible;
                    txtFileSecurityWarning.Visibility = Visibility.Collapsed;
                }
                else
                {
                    btnDownloadFile.Visibility = Visibility.Visible;
                    btnDownloadFile.Tag = filePath;
                    DownloadButtonText.Text = "Open with Windows";
                    txtFileBlockedWarning.Visibility = Visibility.Collapsed;
                    txtFileSecurityWarning.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                App.LogException(ex, "PlaylistViewer:ShowFileInfo");
            }
        }

        /// <summary>
        /// The page opens outside this control, which is why the caller hides every panel
        /// afterwards.
        /// </summary>
        private void ShowHTML(string strUri)
        {
            // HACK! Assuming that this function should never be used but with local cache HTML, which means no Browser name is necessary
            App.MainAppWindow.RunOnlineViewer(strUri, false);
        }

        /// <summary>
        /// Creates a fresh audio player for each item and wires its volume, mute, end, tick, button
        /// and activity events. The player is sized to the audio panel's width at a fixed 80-pixel
        /// height and becomes the only child of the holder panel before playback. A missing local
        /// file only sets the status text, and playback is still attempted because the string may
        /// be a remote address.
        /// </summary>
        private void PlayAudio(string strFilename)
        {
            AudioPlayer = new MediaPlayer();
            // Stored volume uses a 0–10 scale, so the default of 9.0 gives a player volume of 0.9.
            // Player_VolumeChanged writes the value back multiplied by 10.
            AudioPlayer.Volume = App.GetUserSettingDouble("volume", 9.0) / 10.0;
            AudioPlayer.VolumeChanged += Player_VolumeChanged;
            AudioPlayer.IsMutedChanged += Player_IsMutedChanged;
            AudioPlayer.MediaEnded += Player_MediaEnded;
            AudioPlayer.Tick += Player_Tick;
            AudioPlayer.Visibility = Visibility.Visible;
            AudioPlayer.ButtonClicked += VideoPlayer_ButtonClicked;
            AudioPlayer.OnUserAction += (bool bNoAction, Border border ) => {
                MediaPlayerBorder = border;
                this.UserAction(bNoAction);
            };

            //match width of player to div
            Binding poBinding = new Binding
            {
                Source = this.AudioPlayerPanelBorder,
                Path = new PropertyPath("ActualWidth"),
                Mode = BindingMode.OneWay
            };
            AudioPlayer.SetBinding(MediaPlayer.WidthProperty, poBinding);
            AudioPlayer.Height = 80;
            AudioPlayer.VerticalAlignment = VerticalAlignment.Bottom;

            if (!System.IO.File.Exists(strFilename))
            {
                txtStatus.Text = strFilename + " not found."; 
            }
            AudioPlayerHolderPanel.Children.Clear();
            AudioPlayerHolderPanel.Children.Add(AudioPlayer);
            SetupAudioVisuals(strFilename);
            AudioPlayer.PlayMedia(strFilename);

        }

        /// <summary>
        /// Reuses the package thumbnail as artwork or shows a fallback icon. The panel is titled
        /// with the playlist subject, or the file name without extension, and the file name is
        /// shown below. The equalizer then starts.
        /// </summary>
        private void SetupAudioVisuals(string strFilename)
        {
            // Use the thumbnail image if it loaded for this package
            if (ThumbnailImageWPF.Source != null)
            {
                AudioThumbnailImage.Source = ThumbnailImageWPF.Source;
                AudioIconFallback.Visibility = Visibility.Collapsed;
            }
            else
            {
                AudioThumbnailImage.Source = null;
                AudioIconFallback.Visibility = Visibility.Visible;
            }

            // Title: prefer package subject, fallback to filename
            string title = m_PlayListReader?.Subject;
            if (string.IsNullOrEmpty(title))
                title = System.IO.Path.GetFileNameWithoutExtension(strFilename);
            AudioTitleText.Text = title;

            // Filename line
            AudioFilenameText.Text = System.IO.Path.GetFileName(strFilename);

            // Start equalizer animation
            StartEqualizerAnimation();
        }

        /// <summary>
        /// Every 180 ms, each of the nine bars is animated to a random height over 150 ms, so each
        /// move finishes before the next tick. Stopping the old timer first keeps a single timer
        /// running across items.
        /// </summary>
        private void StartEqualizerAnimation()
        {
            StopEqualizerAnimation();

            var bars = new[] { EqBar1, EqBar2, EqBar3, EqBar4, EqBar5, EqBar6, EqBar7, EqBar8, EqBar9 };
            var random = new System.Random();

            _equalizerTimer = new System.Windows.Threading.DispatcherTimer();
            _equalizerTimer.Interval = System.TimeSpan.FromMilliseconds(180);
            _equalizerTimer.Tick += (s, e) =>
            {
                foreach (var bar in bars)
                {
                    // NextDouble returns values in [0, 1), so heights range from 4 up to just
                    // below 32.
                    double targetHeight = 4 + (random.NextDouble() * 28);
                    var anim = new DoubleAnimation(targetHeight, System.TimeSpan.FromMilliseconds(150));
                    anim.EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseInOut };
                    bar.BeginAnimation(FrameworkElement.HeightProperty, anim);
                }
            };
            _equalizerTimer.Start();
        }

        /// <summary>
        /// Stops the bars' timer. The bars hold whatever heights their last animations reached.
        /// </summary>
        private void StopEqualizerAnimation()
        {
            if (_equalizerTimer != null)
            {
                _equalizerTimer.Stop();
                _equalizerTimer = null;
            }
        }

        /// <summary>
        /// Saves the mute choice in user settings each time it changes.
        /// </summary>
        private void Player_IsMutedChanged(bool IsMuted)
        {
            App.SaveUserSetting("muted", IsMuted);
        }

        /// <summary>
        /// Publishes "&lt;state&gt;... hh:mm:ss / hh:mm:ss" to the frame window and the app's
        /// now-playing text, for example "&lt;state&gt;... 00:01:05 / 00:03:20". Ticks at position
        /// zero are skipped, so the "playing" status is not overwritten before the media starts.
        /// </summary>
        private void Player_Tick(MediaPlayer.State state, TimeSpan position, TimeSpan length)
        {
            if (position.TotalSeconds > 0)
            {
                string statusText = state.ToString() + "... " + string.Format(@"{0:hh\:mm\:ss}", position) + " / " + string.Format(@"{0:hh\:mm\:ss}", length);
                m_SlidingFrameWindow.StatusText = statusText;
                App.SetNowPlayingTimeText(statusText);
            }
        }

        /// <summary>
        /// Uses the same status format for the separate video window, but updates only the frame
        /// window's status.
        /// </summary>
        private void VideoPlayer_Tick(VideoPlayerWindow.State state, TimeSpan position, TimeSpan length)
        {
            if (position.TotalSeconds > 0)
            {
                m_SlidingFrameWindow.StatusText = state.ToString() + "... " + string.Format(@"{0:hh\:mm\:ss}", position) + " / " + string.Format(@"{0:hh\:mm\:ss}", length);
            }
        }

        /// <summary>
        /// Equivalent to ShowPanel with a name that matches none of the panels.
        /// </summary>
        private void HideAllPanels()
        {
            ShowPanel(string.Empty);
        }

        /// <summary>
        /// Makes at most one of the nine panel borders visible: the one whose name matches exactly,
        /// case-sensitively. Any name not listed collapses all nine.
        /// </summary>
        private void ShowPanel(string strPanel)
        {
            VideoPlayerPanelBorder.Visibility = strPanel == "Video" ? Visibility.Visible : Visibility.Collapsed;
            AudioPlayerPanelBorder.Visibility = strPanel == "Audio" ? Visibility.Visible : Visibility.Collapsed;
            PhotoViewerPanelBorder.Visibility = strPanel == "Photos" ? Visibility.Visible : Visibility.Collapsed;
            BrowserPanelBorder.Visibility = strPanel == "Browser" ? Visibility.Visible : Visibility.Collapsed;
            FileDownloadPanelBorder.Visibility = strPanel == "Files" ? Visibility.Visible : Visibility.Collapsed;
            TextPanelBorder.Visibility = strPanel == "Text" ? Visibility.Visible : Visibility.Collapsed;
            EmailPanelBorder.Visibility = strPanel == "Email" ? Visibility.Visible : Visibility.Collapsed;
            EpubPanelBorder.Visibility = strPanel == "Epub" ? Visibility.Visible : Visibility.Collapsed;
            YouTubePanelBorder.Visibility = strPanel == "YouTube" ? Visibility.Visible : Visibility.Collapsed;
        }

        private void VideoPlayer_MediaOpened(object sender, RoutedEventArgs e)
        {
        }

        public TelmeTo.SSPackageListItem PackageListItem
        {
            get
            {
                return m_PackageListItem;
            }
        }

        private bool DownloadPlaylistXML()
        {
            return false;
        }

        /// <summary>
        /// This function fades out the thumbnail image over the top of the image container.</summary>
        private void FadeOutThumbnailURL()
        {
            // Opacity animates from 0.9 to 0 over three seconds, whatever the image's current
            // opacity.
            System.Windows.Media.Animation.DoubleAnimation Animation;
            Animation = new System.Windows.Media.Animation.DoubleAnimation(0.9, 0.0, new Duration(new System.TimeSpan(0, 0, 3)));
            ThumbnailImageWPF.BeginAnimation(System.Windows.UIElement.OpacityProperty, Animation);
        }

        // Sets up a fly-out effect on playlist PREVIOUS/NEXT transitions
        private void AnimatePlaylistTransition(int direction, Action loadNewContent)
        {
            // direction: -1 = backward (panel flies right), 1 = forward (panel flies left)
            if (_isTransitionAnimating)
                return;

            // The flag blocks overlapping transitions. A request made while one is running returns
            // without calling loadNewContent, and the flag clears when the entry slide finishes.
            _isTransitionAnimating = true;

            // Slides by the control's width, or by 1000 units before layout has measured it. With
            // width 800 and direction 1, the panel moves from 0 to −800, skews from 0 to 8° and
            // fades out in 280 ms. After loading, it enters from +800 with a −8° skew and fades in
            // over another 280 ms.
            double slideDistance = this.ActualWidth > 0 ? this.ActualWidth : 1000;
            double skewAngle = 8.0;

            Duration transitionDuration = new Duration(TimeSpan.FromMilliseconds(280));

            // Exit accelerates out, entry decelerates in
            var easeInOut = new CubicEase { EasingMode = EasingMode.EaseIn };
            var easeIn = new CubicEase { EasingMode = EasingMode.EaseOut };

            // Phase 1: outgoing panel slides off-screen
            var exitTranslate = new DoubleAnimation(0, -direction * slideDistance, transitionDuration);
            exitTranslate.EasingFunction = easeInOut;

            var exitSkew = new DoubleAnimation(0, direction * skewAngle, transitionDuration);
            exitSkew.EasingFunction = easeInOut;

            var exitOpacity = new DoubleAnimation(1, 0, transitionDuration);
            exitOpacity.EasingFunction = easeInOut;

            // New content loads only once the exit slide completes, while the panel is transparent
            // and off to the side, so the switch itself is not seen.
            exitTranslate.Completed += (s, e) =>
            {
                // Load new content while panel is off-screen
                loadNewContent();

                // Phase 2: incoming panel slides in from opposite direction
                var enterTranslate = new DoubleAnimation(direction * slideDistance, 0, transitionDuration);
                enterTranslate.EasingFunction = easeIn;

                var enterSkew = new DoubleAnimation(-direction * skewAngle, 0, transitionDuration);
                enterSkew.EasingFunction = easeIn;

                var enterOpacity = new DoubleAnimation(0, 1, transitionDuration);
                enterOpacity.EasingFunction = easeIn;

                // Only the translate animation's completion clears the flag; the skew and opacity
                // animations share its duration.
                enterTranslate.Completed += (s2, e2) =>
                {
                    _isTransitionAnimating = false;
                };

                MediaPlayerTranslate.BeginAnimation(TranslateTransform.XProperty, enterTranslate);
                MediaPlayerSkew.BeginAnimation(SkewTransform.AngleXProperty, enterSkew);
                MediaPlayerGrid.BeginAnimation(UIElement.OpacityProperty, enterOpacity);
            };

            // All three exit animations start together on the same translate and skew transforms
            // and grid opacity that the entry phase later animates back.
            MediaPlayerTranslate.BeginAnimation(TranslateTransform.XProperty, exitTranslate);
            MediaPlayerSkew.BeginAnimation(SkewTransform.AngleXProperty, exitSkew);
            MediaPlayerGrid.BeginAnimation(UIElement.OpacityProperty, exitOpacity);
        }

        /// <summary>
        /// Plays the item's DownloadURL in the embedded media player.
        /// </summary>
        private void PlayYouTubeVideo(PlayListItem item)
        {
            //The Download URL should already be renewed
            PlayVideo(item.DownloadURL);
        }

        /// <summary>
        /// Builds a fresh MediaPlayer for each video and restores volume (0–10 scale, default 9
        /// giving 0.9) and mute from installation settings. It wires end, tick, button and activity
        /// events and binds player and thumbnail size to PlayerBorder. The thumbnail is added to
        /// the panel before the player, so the player is layered above it. A missing local file
        /// only sets the status text, since the string may be a remote address.
        /// </summary>
        private void PlayVideo(string strFilename)
        {
            // Hide the black thumbnail bars while waiting for media opened.
            ThumbnailImageSL.Visibility = Visibility.Collapsed;
            VideoPlayer = new MediaPlayer();
            VideoPlayer.SetThumbnail(ThumbnailImageWPF.Source);
            VideoPlayer.Volume = App.GetInstallationSettingDouble("Volume", 9.0) / 10.0;
            VideoPlayer.IsMuted = App.GetInstallationSettingBool("muted", false);
            VideoPlayer.VolumeChanged += new MediaPlayer.VolumeChangedDelegate(Player_VolumeChanged);
            VideoPlayer.IsMutedChanged += new MediaPlayer.IsMutedChangedDelegate(Player_IsMutedChanged);
            VideoPlayer.MediaEnded += Player_MediaEnded;
            VideoPlayer.Tick += Player_Tick;
            VideoPlayer.ButtonClicked += VideoPlayer_ButtonClicked;
            VideoPlayer.OnUserAction += (bool bNoAction, Border border) => {
                MediaPlayerBorder = border;
                this.UserAction(bNoAction);
            };

            //match width of player to div
            Binding poBinding = new Binding
            {
                Source = this.PlayerBorder,
                Path = new PropertyPath("ActualWidth"),
                Mode = BindingMode.OneWay
            };
            VideoPlayer.SetBinding(MediaPlayer.WidthProperty, poBinding);
            // The thumbnail shares the same bindings, so the placeholder image matches the
            // player's size while the media opens.
            this.ThumbnailImageWPF.SetBinding(Button.WidthProperty, poBinding);
            this.ThumbnailImageWPF.Stretch = Stretch.UniformToFill;

            //match height of player to div
            Binding pbBinding = new Binding
            {
                Source = this.PlayerBorder,
                Path = new PropertyPath("ActualHeight"),
                Mode = BindingMode.OneWay
            };
            VideoPlayer.SetBinding(MediaPlayer.HeightProperty, pbBinding);
            this.ThumbnailImageWPF.SetBinding(Button.HeightProperty, pbBinding);
            VideoPlayer.Visibility = Visibility.Visible;
            VideoPlayerPanel.Children.Clear();
            VideoPlayerPanel.Children.Add(ThumbnailImageWPF);
            if (!System.IO.File.Exists(strFilename))
            {
                txtStatus.Text = strFilename + " not found.";
            }
            VideoPlayer.PlayMedia(strFilename);
            VideoPlayerPanel.Children.Add(VideoPlayer);
            Loader.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Saves volume on the 0–10 scale, so 0.75 is stored as 7.5.
        /// </summary>
        private void Player_VolumeChanged(double volume)
        {
            App.SaveUserSetting("volume", volume * 10);
        }

        /// <summary>
        /// Plays video in a separate VideoPlayerWindow sized like this control, sharing the end,
        /// tick, button and activity handlers. When the local file exists, PlayerBorder is fixed at
        /// 800 high by 600 wide. A missing file only sets the status text.
        /// </summary>
        private void PlayVideoInWindow(string strFilename)
        {
            // Hide the black thumbnail bars while waiting for media opened.
            ThumbnailImageSL.Visibility = Visibility.Collapsed;
            
            VideoPlayerWindow = new VideoPlayerWindow();
            VideoPlayerWindow.MediaEnded += Player_MediaEnded;
            VideoPlayerWindow.Tick += VideoPlayer_Tick;
            VideoPlayerWindow.ButtonClicked += VideoPlayer_ButtonClicked;
            VideoPlayerWindow.OnUserAction += (bool bNoAction, Border border) => {
                MediaPlayerBorder = border;
                this.UserAction(bNoAction);
            };

            //match width of player to div
            Binding poBinding = new Binding
            {
                Source = this.PlayerBorder,
                Path = new PropertyPath("ActualWidth"),
                Mode = BindingMode.OneWay
            };
            VideoPlayerWindow.SetBinding(MediaPlayer.WidthProperty, poBinding);
            this.ThumbnailImageWPF.SetBinding(Button.WidthProperty, poBinding);

            //match height of player to div
            Binding pbBinding = new Binding
            {
                Source = this.PlayerBorder,
                Path = new PropertyPath("ActualHeight"),
                Mode = BindingMode.OneWay
            };
            VideoPlayerWindow.SetBinding(MediaPlayer.HeightProperty, pbBinding);
            this.ThumbnailImageWPF.SetBinding(Button.HeightProperty, pbBinding);
            VideoPlayerWindow.Visibility = Visibility.Visible;
            VideoPlayerPanel.Children.Clear();
            VideoPlayerPanel.Children.Add(ThumbnailImageWPF);
            if (!System.IO.File.Exists(strFilename))
            {
                txtStatus.Text = strFilename + " not found.";
            }
            else
            {
                PlayerBorder.Height = 800;
                PlayerBorder.Width = 600;
            }

            VideoPlayerWindow.PlayMedia(strFilename);
            VideoPlayerWindow.Height = this.Height;
            VideoPlayerWindow.Width = this.Width;
            VideoPlayerWindow.Show();
        }

        /// <summary>
        /// Player buttons carry their command in Tag. A sender that is not a Button, or a Button
        /// without a Tag, runs RunCommand with an empty command, which reaches its default branch.
        /// </summary>
        private void VideoPlayer_ButtonClicked(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            string strCommand = string.Empty;
            if (btn != null)
            {
                if (btn.Tag != null)
                    strCommand = btn.Tag.ToString();
            }

            RunCommand(strCommand);
        }

        /// <summary>
        /// The video player decides when it exists, otherwise the audio player. With neither
        /// present the property reports true. The package buttons receive this value with each
        /// command.
        /// </summary>
        private bool IsPlaying
        {
            get
            {
                if (VideoPlayer != null)
                {
                    if (VideoPlayer.IsPlaying)
                    {
                        return true;
                    }
                    return false;
                }
                if (AudioPlayer != null)
                {
                    if (AudioPlayer.IsPlaying)
                        return true;
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Broadcasts a UI command to the top overlay, both package buttons, the toolbar and the
        /// playlist strip. It then applies local counter and overlay changes, forwards the command
        /// to any live players and finally to the frame window. With more than one item, activity
        /// brings the counter back to full opacity in 200 ms and inactivity dims it to 0.25 over
        /// 500 ms. Single-item playlists collapse the counter on inactivity.
        /// </summary>
        private void HandleCommand(string strCommand, object param = null)
        {
            TopOverlay.HandleCommand(strCommand);
            btnNext.HandleCommand(strCommand, IsPlaying);
            btnPrevious.HandleCommand(strCommand, IsPlaying);
            ToolbarOverlay.HandleCommand(strCommand);
            VeamPlaylist.HandleCommand(strCommand);

            switch (strCommand)
            {
                case "activity":
                    if (m_PlayListReader != null && m_PlayListReader.ItemCount > 1)
                    {
                        ItemCounterPanel.Visibility = Visibility.Visible;
                        ItemCounterPanel.BeginAnimation(UIElement.OpacityProperty,
                            new DoubleAnimation(1.0, new TimeSpan(0, 0, 0, 0, 200)));
                    }
                    break;
                case "inactivity":
                    if (m_PlayListReader != null && m_PlayListReader.ItemCount > 1)
                    {
                        ItemCounterPanel.BeginAnimation(UIElement.OpacityProperty,
                            new DoubleAnimation(0.25, new TimeSpan(0, 0, 0, 0, 500)));
                    }
                    else
                    {
                        ItemCounterPanel.Visibility = Visibility.Collapsed;
                    }
                    break;
                // "ended" hides the YouTube overlay without closing it.
                case "ended":
                    if (m_YoutubeOverlay != null)
                        m_YoutubeOverlay.Visibility = Visibility.Collapsed;
                    break;
            }

            if (VideoPlayer != null)
                VideoPlayer.HandleCommand(strCommand);

            if (AudioPlayer != null)
                AudioPlayer.HandleCommand(strCommand);

            m_SlidingFrameWindow.HandleCommand(strCommand, null);
        }

        /// <summary>
        /// Switches between active and idle controls only when the state changes. Idle hides the
        /// player's control border, fades the YouTube button over 500 ms and broadcasts
        /// "inactivity". Active stops the done panel's ad timer, restores the border to 0.9
        /// opacity, shows the YouTube button and broadcasts "activity". The done panel is told the
        /// full-screen state either way.
        /// </summary>
        private void UserAction(bool bNoAction)
        {
            try
            {
                if (bNoAction == m_bUserInactive)
                {
                    // no change, don't process
                    return;
                }

                DoubleAnimation FadeBackOutAnimation = new DoubleAnimation();

                FadeBackOutAnimation.To = 0.0;
                FadeBackOutAnimation.From = 1.0;
                FadeBackOutAnimation.Duration = new TimeSpan(0, 0, 3);

                DoubleAnimation RemoveAnimation = new DoubleAnimation();
                RemoveAnimation.To = 0.0;
                RemoveAnimation.From = 1.0;
                RemoveAnimation.Duration = new TimeSpan(0, 0, 0, 0, 500);

                DoubleAnimation FillBackInAnimation = new DoubleAnimation();
                FillBackInAnimation.To = 1.0;
                FillBackInAnimation.From = 0.0;
                FillBackInAnimation.Duration = new TimeSpan(0, 0, 0, 0, 500);

                DoubleAnimation FadeBackInAnimation2 = new DoubleAnimation();
                FadeBackInAnimation2.To = 0.6;
                FadeBackInAnimation2.From = 0.0;
                FadeBackInAnimation2.Duration = new TimeSpan(0, 0, 15);

                DonePanel.FullScreen(bNoAction);

                if (bNoAction)
                {
                    if (MediaPlayerBorder != null)
                        MediaPlayerBorder.Opacity = 0;

                    YoutubeButton.BeginAnimation(UIElement.OpacityProperty, RemoveAnimation);
                    // Handle "No User Action", dim the controls
                    HandleCommand("inactivity");
                }
                else
                {
                    // There was user action.  Cancel the AdTimer and make all the controls reappear
                    DonePanel.StopAdTimer();
                    if (MediaPlayerBorder != null)
                    {
                        MediaPlayerBorder.Opacity = 0.9f;
                    }
                    YoutubeButton.Visibility = Visibility.Visible;
                    HandleCommand("activity");
                }
            }
            catch (Exception ex)
            {
                // It's apparently thrown when trying to animate while animation onUserAction is applied
            }
            // Set after the try block, so the new state is recorded even when an animation throws
            // and the exception is swallowed.
            m_bUserInactive = bNoAction;
        }

        private void Player_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Advances after any media, photo countdown or YouTube video ends. It clears the equalizer
        /// and countdown state, then animates forward to the next index. Past the end, the index is
        /// held on the last item (with 5 items: 4 goes to 5 and back to 4), the counter is
        /// refreshed and "ended" is broadcast.
        /// </summary>
        private void Player_MediaEnded(object sender, EventArgs e)
        {
            StopEqualizerAnimation();

            // Stop and clear any photo countdown timer
            if (PhotoTimer != null)
            {
                PhotoTimer.Stop();
                PhotoTimerText.Visibility = Visibility.Collapsed;
                PhotoTimer = null;
            }
            txtItemTimer.Text = "";
            btnStopTimer.Visibility = Visibility.Collapsed;

            m_nMediaIndex++;
            if (m_nMediaIndex < m_PlayListReader.ItemCount)
            {
                // Direction 1 slides the old item out to the left and brings the new one in from
                // the right.
                AnimatePlaylistTransition(1, () => PlayMediaItem());
            }
            else
            {
                m_nMediaIndex = m_PlayListReader.ItemCount - 1;
                // Keep counter showing "X of Y" — don't clear to "Completed"
                UpdateItemCounter();
                HandleCommand("ended");
                NextPrevButtonsPanel.Opacity = 1.0; //restore to light gray
            }
        }
        /// <summary>
        /// Builds the list bound to the playlist strip. Items whose file name starts with "http"
        /// are added unchanged. For local items the thumbnail name comes from ThumbnailURL, or from
        /// Thumbnail when that is empty. When no such thumbnail file exists on disk, ThumbnailURL
        /// becomes a remote storage address built from the owner and package IDs and the
        /// thumbnail's file name.
        /// </summary>
        private void PopulateData()
        {
            List<PlayListItem> listplaylistitems = new List<PlayListItem>();

            if (m_PlayListReader.PlayListItems != null)
            {
                foreach (PlayListItem item in m_PlayListReader.PlayListItems)
                {
                    string strFilename = item.FileName;
                    string strThumbnailFilename = item.ThumbnailURL;

                    //If there's no name in the thumbnail, we were probably not sent one.  What 
                    //to do in this case?  Payload type of 1 or 2 might indicate the right thumbnail
                    //but we don't yet have payload type 1 or 2.
                    if (string.IsNullOrEmpty(strThumbnailFilename))
                    {
                        strThumbnailFilename = item.Thumbnail;
                    }

                    if (strFilename.StartsWith("http"))
                    {
                        listplaylistitems.Add(item);
                    }
                    else
                    {
                        string strDataPath = m_PackageListItem.LocalStoragePath;
                        string strThumbnailPath;

                        if (!string.IsNullOrEmpty(strThumbnailFilename) && System.IO.File.Exists(strThumbnailFilename))
                        {
                            // Path.Combine returns the thumbnail path itself when it is rooted, so
                            // "C:\t\a.jpg" stays "C:\t\a.jpg", while a relative name is placed
                            // under LocalStoragePath.
                            strThumbnailPath = System.IO.Path.Combine(strDataPath, strThumbnailFilename);
                            // Must assume that it may be in this location, so we'll
                            // double check that it's not... then we'll send them to
                            // the server...
                            if (System.IO.File.Exists(strThumbnailPath))
                            {
                                item.ThumbnailURL = strThumbnailPath;
                            }
                            else
                            {
                                // Generate an image for the list box based on the file
                                // type.  Everything is considered a vedio at this point
                                // unless we have working, unbroken thumbnails.
                                string FileExtension = Path.GetExtension(strThumbnailFilename);
                                strThumbnailFilename = "https://product.example/images/";
                                switch (FileExtension.ToLower())
                                {
                                    case "wmv":
                                    case "mp4":
                                    case "avi":
                                        strThumbnailFilename += "Video.png";
                                        break;
                                    case "mp3":
                                        strThumbnailFilename = "Audio.png";
                                        break;
                                    case "jpg":
                                    case "gif":
                                    case "png":
                                    case "bmp":
                                    case "jpeg":
                                        strThumbnailFilename += "https://storage.example/" + m_PackageListItem.OwnerID + "/playlists/" + this.m_PackageListItem.PackageID + "/" + item.FileName;
                                        break;
                                    default:
                                        item.ThumbnailURL = "Attachment.png";
                                        break;
                                }
                            }
                        }
                        else
                        {
                            string strFilenameOnly = strThumbnailFilename;

                            // Only the file-name part is kept, so "thumbs\a.jpg" and
                            // "thumbs/a.jpg" both contribute "a.jpg" to the address.
                            if (!string.IsNullOrEmpty(strThumbnailFilename) && (strThumbnailFilename.Contains("\\") || strThumbnailFilename.Contains("/")))
                            {
                                strFilenameOnly = Path.GetFileName(strThumbnailFilename);
                            }
                            var downloadThumbnailurl = "https://storage.example/" + m_PackageListItem.OwnerID + "/playlists/" + this.m_PackageListItem.PackageID + "/" + strFilenameOnly;
                            item.ThumbnailURL = downloadThumbnailurl;
                        }
                        listplaylistitems.Add(item);
                    }
                }
            }

            // The playlist strip gets the adjusted items, while the control keeps the reader
            // itself as its data context.
            VeamPlaylist.DataContext = listplaylistitems;
            this.DataContext = m_PlayListReader; // for Owner binding

            // A visible status line marks sessions running against the test web service.
            if (App.IsTestWebService)
            {
                txtStatus.Text = "Using local web service! -- SHOULD ONLY BE DONE IN DEBUG";
                txtStatus.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Fills empty recipient names with their e-mail address in place and returns the same
        /// list. Null input returns null.
        /// </summary>
        private List<TelmeToUser> MassageRecipientsData(List<TelmeTo.ServiceReference.TelmeToUser> Recipients)
        {
            if (Recipients != null)
            {
                foreach (TelmeToUser recipient in Recipients)
                {
                    if (String.IsNullOrEmpty(recipient.Name))
                    {
                        recipient.Name = recipient.EmailAddress;
                    }
                }
            }
            return Recipients;
        }

        /// <summary>
        /// Reports a view of the package for the current user by calling the synchronous service
        /// method on a background thread, so the UI is not blocked. A non-success result or an
        /// exception is only logged. IsBackground lets the process exit without waiting for the
        /// call.
        /// </summary>
        private void IncrementPackageClientViews(string strPackageID)
        {
            App.ServiceClient.IncrementPackageClientViewsCompleted += new EventHandler<IncrementPackageClientViewsCompletedEventArgs>(ServiceClient_IncrementPackageClientViewsCompleted);
            new Thread(new ThreadStart(() =>
            {
                try
                {
                    TelmeToDBResult result = App.ServiceClient.IncrementPackageClientViews(strPackageID, App.CurrentUserID);
                    if (result.Results != TelmeToDBResults.Success)
                    {
                        App.LogEvent("IncrementPackageClientViews failed: " + result.Message);
                    }
                }
                catch (Exception ex)
                {
                    App.LogEvent("IncrementPackageClientViews failed: " + ex.Message);
                }
            })) { IsBackground = true }.Start();
        }

        void ServiceClient_IncrementPackageClientViewsCompleted(object sender, IncrementPackageClientViewsCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Stops and drops both players, closes and drops the static YouTube overlay, and blanks
        /// whichever WebView2 controls were initialized. Exceptions from blanking are ignored.
        /// </summary>
        public void CleanUp()
        {
            if (VideoPlayer != null)
            {
                VideoPlayer.Stop();
                VideoPlayer = null;
            }

            if (AudioPlayer != null)
            {
                AudioPlayer.Stop();
                AudioPlayer = null;
            }

            if (m_YoutubeOverlay != null)
            {
                m_YoutubeOverlay.Close();
                m_YoutubeOverlay = null;
            }

            // Reset WebView2 controls to free resources
            if (_epubWebViewInitialized)
            {
                try
                {
                    epubWebView.NavigateToString("<html><body></body></html>");
                }
                catch { }
            }

            if (_youtubeWebViewInitialized)
            {
                try
                {
                    youtubeWebView.Source = new System.Uri("about:blank");
                }
                catch { }
            }
        }

        public void btnPrevNextChannel_Click(object sender, RoutedEventArgs e)
        {
            App.PlayChannel((sender as Button).DataContext as TelmeTo.SSChannel);
        }

        /// <summary>
        /// Hooks WndProc into the message loop of the window hosting the sliding frame, so hardware
        /// media keys reach the viewer.
        /// </summary>
        private void PlaylistViewer_Loaded(object sender, RoutedEventArgs e)
        {
            HwndSource.FromHwnd(new WindowInteropHelper(m_SlidingFrameWindow).Handle).AddHook(new HwndSourceHook(WndProc));
        }

        /// <summary>
        /// Decodes WM_APPCOMMAND: the command is the high word of lParam with its top four device
        /// bits masked off. For lParam 0x002E0000 the command is 46, so "play" runs, and 47 runs
        /// "pause". Other messages and commands pass through untouched: handled is never set and
        /// zero is returned.
        /// </summary>
        public static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            const int WM_APPCOMMAND = 0x0319;
            const int APPCOMMAND_MEDIA_PLAY = 46;
            const int APPCOMMAND_MEDIA_PAUSE = 47;

            if (msg == WM_APPCOMMAND)
            {
                int command = (int)(((uint)(int)lParam >> 16) & 0x0FFF);
                switch (command)
                {
                    case APPCOMMAND_MEDIA_PLAY:
                        _PlaylistViewer.RunCommand("play");
                        break;
                    case APPCOMMAND_MEDIA_PAUSE:
                        _PlaylistViewer.RunCommand("pause");
                        break;
                }
            }
            return IntPtr.Zero;
        }

        private void PlaylistViewer_KeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Events from the top overlay run as viewer commands.
        /// </summary>
        private void TopOverlay_OverlayEvent(string strEvent, object param)
        {
            RunCommand(strEvent);
        }

        /// <summary>
        /// Turns a close request into CloseWindows and cancels the overlay's own close handling.
        /// </summary>
        private void TopOverlay_StateChange(string strState, ref bool bCancel)
        {
            if (strState == "close")
            {
                CloseWindows();
                bCancel = true;
            }
        }

        /// <summary>
        /// Left and Right switch packages. The handler unsubscribes itself after acting, so a
        /// second arrow press is not handled by this method.
        /// </summary>
        private void m_SlidingFrameWindow_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Left:
                    btnPrevious_Click(null, null);
                    m_SlidingFrameWindow.KeyDown -= m_SlidingFrameWindow_KeyDown;
                    break;
                case Key.Right:
                    btnNext_Click(null, null);
                    m_SlidingFrameWindow.KeyDown -= m_SlidingFrameWindow_KeyDown;
                    break;
            }
        }

        private void FlyInPlayerTextOverlay_ButtonClicked(object sender, RoutedEventArgs e)
        {
            CloseWindows();
        }

        /// <summary>
        /// Plays the item picked in the playlist strip or in the YouTube overlay's list; the sender
        /// must be a ListView. Selecting the index already playing does nothing, which also absorbs
        /// the event raised when PlayMediaItem sets SelectedIndex. Direction comes from
        /// _transitionDirection when set, otherwise from the index change. For example, with 5
        /// items, DecrementPlaylist from 0 selects 4 but still slides backward.
        /// </summary>
        private void MitarenPlaylist_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListView listView = sender as ListView;
            if (m_nMediaIndex != listView.SelectedIndex)
            {
                int newIndex = listView.SelectedIndex;
                int direction = _transitionDirection;
                if (direction == 0)
                {
                    direction = newIndex > m_nMediaIndex ? 1 : -1;
                }
                m_nMediaIndex = newIndex;
                // Single-item playlists skip the slide animation and play directly.
                if (m_PlayListReader != null && m_PlayListReader.ItemCount > 1)
                {
                    AnimatePlaylistTransition(direction, () => PlayMediaItem());
                }
                else
                {
                    PlayMediaItem();
                }
                _transitionDirection = 0;
            }
        }

        private void btnPlayAudio_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnPauseAudio_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnPlayVideo_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnPauseVideo_Click(object sender, RoutedEventArgs e)
        {
        }

        private void ChangeMediaVolume(object sender, RoutedPropertyChangedEventArgs<double> args)
        {
        }

        private void ChangeMediaSpeedRatio(object sender, RoutedPropertyChangedEventArgs<double> args)
        {
        }

        private void Element_MediaOpened(object sender, EventArgs e)
        {
        }

        private void Element_MediaEnded(object sender, EventArgs e)
        {
        }

        private void SeekToMediaPosition(object sender, RoutedPropertyChangedEventArgs<double> args)
        {
        }

        /// <summary>
        /// Runs toolbar, overlay, media-key and player commands, matched case-insensitively. Play,
        /// pause and the response commands act on whichever players exist, and "reply" and
        /// "respond" are the same. Flag commands change the package item directly, "folder" opens
        /// its storage folder through the shell, and unknown commands show the wait screen and
        /// beep. Folder statistics are refreshed after every command.
        /// </summary>
        public void RunCommand(string strCommand)
        {
            App.LogEntry("commands", "PlaylistViewer.RunCommand(" + strCommand + ")");
            switch (strCommand.ToLower())
            {
                case "marknew":
                    m_PackageListItem.Read = false;
                    break;
                case "markread":
                    m_PackageListItem.Read = true;
                    break;
                // Archive closes the viewer before flagging the package and updating the status
                // page and folder counts.
                case "archive":
                    CloseWindows();
                    m_PackageListItem.Archived = true;
                    App.StatusPage.ProcessPackageFlag(m_PackageListItem.PackageID);
                    App.FoldersPage.InFolderPage.UpdateStats();
                    break;
                case "folder":
                    new Process { StartInfo = new ProcessStartInfo(m_PackageListItem.LocalStoragePath) }.Start();
                    break;
                case "pause":
                    if (VideoPlayer != null)
                        VideoPlayer.Pause();
                    if (AudioPlayer != null)
                        AudioPlayer.Pause();
                    break;
                case "play":
                    if (VideoPlayer != null)
                        VideoPlayer.Play();
                    if (AudioPlayer != null)
                        AudioPlayer.Play();
                    break;
                case "share":
                    if (VideoPlayer != null)
                        VideoPlayer.Pause();
                    if (AudioPlayer != null)
                        AudioPlayer.Pause();
                    MessageWindow.ShowSharePage(new SharePage(m_PackageListItem), "Share");
                    break;
                case "forward":
                    if (VideoPlayer != null)
                        VideoPlayer.Pause();
                    if (AudioPlayer != null)
                        AudioPlayer.Pause();
                    Respond("Forward");
                    break;
                case "respond":
                case "reply":
                    if (VideoPlayer != null)
                        VideoPlayer.Pause();
                    if (AudioPlayer != null)
                        AudioPlayer.Pause();
                    Respond("Reply");
                    break;
                case "followup":
                    m_PackageListItem.FollowUp = true;
                    break;
                case "clearfollowup":
                    m_PackageListItem.FollowUp = false;
                    break;
                case "close":
                    CloseWindows();
                    break;
                case "info":
                    MessageWindow.ShowInfoPage(new InfoPage(m_PackageListItem), "Info");
                    break;
                case "next":
                    btnNext_Click(btnNext, null);
                    break;
                case "previous":
                    btnPrevious_Click(btnPrevious, null);
                    break;
                default:
                    waitScreen.ShowWaitScreen(strCommand);
                    App.Beep();
                    break;
            }
            App.FoldersPage.InFolderPage.UpdateStats();
        }

        private void btnForward_Click(object sender, RoutedEventArgs e)
        {
            Respond("Forward");
        }

        private void btnReply_Click(object sender, RoutedEventArgs e)
        {
            Respond("Reply");
        }

        private void btnReplyAll_Click(object sender, RoutedEventArgs e)
        {
            Respond("ReplyAll");
        }

        /// <summary>
        /// Starts a reply, reply-all or forward package. With package info present, the main window
        /// builds a response to it. Otherwise the first playlist file becomes the attachment of a
        /// new package, which needs at least one item.
        /// </summary>
        private void Respond(string strResponseType)
        {
            if (m_PackageListItem != null)
            {
                string strOwnerEmail = m_PlayListReader.Owner.EmailAddress;
                strOwnerEmail = m_PackageListItem.OwnerEmail;
                m_PackageListItem.OwnerEmail = strOwnerEmail;
                App.MainAppWindow.NewResponsePackage(m_PackageListItem, strResponseType);
                return;
            }

            string strFilename = m_PlayListReader.PlayListItems[0].FileName;
            App.MainAppWindow.NewAttachmentPackage(strFilename, strResponseType);
        }

        /// <summary>
        /// Opens the path or address in the Tag through explorer.exe, which hands it to the
        /// registered handler. Quote characters are removed so it stays a single quoted argument.
        /// </summary>
        private void btnDownloadFile_Click(object sender, RoutedEventArgs e)
        {
            string strFile = btnDownloadFile.Tag.ToString();
            new Process { StartInfo = new ProcessStartInfo("explorer.exe", "\"" + strFile.Replace("\"", "") + "\"") }.Start();
        }

        /// <summary>
        /// Opens a fixed address through the shell, so it appears in the default browser.
        /// </summary>
        private void btnAd1_Click(object sender, RoutedEventArgs e)
        {
            string strUrl = "http://www.google.com/#hl=en&q=mortgage refinancing";
            new Process { StartInfo = new ProcessStartInfo(strUrl) }.Start();
        }

        private void btnAd2_Click(object sender, RoutedEventArgs e)
        {
            string strUrl = "http://www.youtube.com/watch?v=rI-pct3zy18";
            new Process { StartInfo = new ProcessStartInfo(strUrl) }.Start();
        }

        private void CalrorioAd_Click(object sender, RoutedEventArgs e)
        {
            string strUrl = "http://product.example";
            new Process { StartInfo = new ProcessStartInfo(strUrl) }.Start();
        }

        public void btnNextChannel_Click(object sender, RoutedEventArgs e)
        {
        }

        public void btnPreviousChannel_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Moves to the next package after sliding the frame in from the next side. The target
        /// comes from the sender's DataContext (a Grid's context is carried on a temporary Button),
        /// then from App.GetNextPackage. With no next package the viewer closes.
        /// </summary>
        public void btnNext_Click(object sender, RoutedEventArgs e)
        {
            m_SlidingFrameWindow.SlideFrameInFromNextButton();
            Button button=sender as Button;
            if (button == null)
            {
                Grid grid = sender as Grid;
                if (grid != null)
                {
                    button = new Button();
                    button.DataContext = grid.DataContext;
                }
            }

            SSPackageListItem next;
            next = null;

            if (button != null)
                next = button.DataContext as SSPackageListItem;
            if ((next == null) && (m_PackageListItem != null))
                next = App.GetNextPackage(m_PackageListItem);

            if (next == null)
            {
                CloseWindows();
            }

            if (next != null)
                m_SlidingFrameWindow.ViewPlaylist(next);
        }

        /// <summary>
        /// Slides the frame and opens the package before the current one, or closes the viewer when
        /// there is none. The lookup starts from m_PackageListItem.
        /// </summary>
        public void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            m_SlidingFrameWindow.SlideFrameLeft();
            SSPackageListItem previous = App.GetPreviousPackage(m_PackageListItem);
            if (previous == null)
            {   
                CloseWindows();
            }
            else
                m_SlidingFrameWindow.ViewPlaylist(previous);
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            MessageWindow.ShowMessageWindow("Error: This button should not show in the Windows client");
        }

        /// <summary>
        /// Shuts the viewer down in order: stop both players, blank the YouTube page so its audio
        /// ends, close the overlay, slide the frame up and close it, then tell the main window its
        /// now-playing view is gone. The players are stopped but not released; CleanUp releases
        /// them.
        /// </summary>
        private void CloseWindows()
        {
            if (this.VideoPlayer != null)
            {
                this.VideoPlayer.Stop();
            }

            if (this.AudioPlayer != null)
            {
                this.AudioPlayer.Stop();
            }

            // Stop YouTube WebView playback before closing to prevent audio continuing
            if (_youtubeWebViewInitialized)
            {
                try
                {
                    youtubeWebView.Source = new System.Uri("about:blank");
                }
                catch { }
            }

            if (m_YoutubeOverlay != null)
            {
                m_YoutubeOverlay.Close();
                m_YoutubeOverlay = null;
            }

            m_SlidingFrameWindow.SlideUpAndClose(true);

            // HACK!  I think it's an antipattern for the viewer to talk back to the App.  
            // This message speaks back to the main window to remove the draggables.  
            App.MainAppWindow.CloseNowPlayingWindow();
        }

        #region VeamPlaylist
        /// <summary>
        /// Forwards key presses to whichever players exist, so their own shortcuts work.
        /// </summary>
        public void PlaylistViewer1_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (VideoPlayer != null)
                VideoPlayer.UserControl_KeyDown(sender, e);
            if (AudioPlayer != null)
                AudioPlayer.UserControl_KeyDown(sender, e);
        }

        /// <summary>
        /// Selects the previous list entry, wrapping from the first to the last, and marks the move
        /// as backward for the transition. With 5 items, index 0 becomes 4.
        /// </summary>
        private void DecrementPlaylist(object sender, RoutedEventArgs e)
        {
            _transitionDirection = -1;
            if (VeamPlaylist.SelectedIndex == 0)
                VeamPlaylist.SelectedIndex = VeamPlaylist.ItemCount -1;
            else
                --VeamPlaylist.SelectedIndex;
        }

        /// <summary>
        /// Selects the next list entry, wrapping from the last to the first, and marks the move as
        /// forward. With 5 items, index 4 becomes 0.
        /// </summary>
        private void IncrementPlaylist(object sender, RoutedEventArgs e)
        {
            _transitionDirection = 1;
            if (VeamPlaylist.ItemCount > VeamPlaylist.SelectedIndex + 1)
                VeamPlaylist.SelectedIndex++;
            else
                VeamPlaylist.SelectedIndex = 0;
        }
        #endregion VeamPlaylist

        #region Threading

        /// <summary>
        /// Selects the clicked thread package and shows its playlist.
        /// </summary>
        /// <param name="sender">Source Button from Settings</param>
        /// <param name="e">Event</param>
        private void ThreadButton_Click(object sender, RoutedEventArgs e)
        {
            (sender as System.Windows.Controls.Button).BorderThickness = new System.Windows.Thickness(20.0);

            // Opens the clicked thread from its first item. The thread list is sorted with the
            // latest received first, only this entry is marked selected, and the frame is dimmed
            // to 0.4. The playlist is shown only if its local folder exists.
            Button btnSender = sender as Button;
            m_nMediaIndex = 0;
            SSPackageListItem thread = btnSender.DataContext as SSPackageListItem;

            // Every thread is given the same list instance from ThreadList.DataContext, so the
            // sort and the Selected flags are seen through all entries.
            thread.ThreadPackages = ThreadList.DataContext as List<SSPackageListItem>;
            thread.ThreadPackages.Sort(new ReverseSentTimeComparer());
            foreach (SSPackageListItem item in thread.ThreadPackages)
            {
                item.Selected = false;
            }
            thread.Selected = true;

            m_SlidingFrameWindow.Opacity = 0.4; // Grays out the background while select thread plays.
            if (Directory.Exists(thread.LocalStoragePath))
            {
                m_SlidingFrameWindow.ViewPlaylist(thread);
            }
        }

        public class ReverseSentTimeComparer : IComparer<SSPackageListItem>
        {
            #region IComparer<CommunitySharingItem> Members

            /// <summary>
            /// Orders later DateReceived values first: comparing times 10 and 5 returns -1,
            /// comparing 5 and 10 returns 1, and equal times return 0.
            /// </summary>
            public int Compare(SSPackageListItem first, SSPackageListItem second)
            {
                if (first.DateReceived < second.DateReceived)
                    return 1;
                if (first.DateReceived > second.DateReceived)
                    return -1;
                return 0;
            }

            #endregion IComparer<CommunitySharingItem> Members
        }

        /// <summary>
        /// A click shows the contact preview at once, without waiting for the hover delay.
        /// </summary>
        private void ContactButton_Click(object sender, RoutedEventArgs e)
        {
            MouseOverTimer_Tick(sender, e);
        }

        // Control over on which button the mouse was over last.
        private Control MouseOverControl;
        // Controls the overlay preview display on which recipient will get a response.
        private Contact MouseOverContact;

        /// <summary>
        /// Each entry subscribes the tick handler and restarts the 300 ms delay. MouseLeave
        /// unsubscribes it, so one subscription is kept per hover.
        /// </summary>
        private void ContactButton_MouseEnter(object sender, MouseEventArgs e)
        {
            MouseOverControl = sender as Control;
            MouseOverTimer.Tick += MouseOverTimer_Tick;
            MouseOverTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
            MouseOverTimer.Start();
        }

        // Show the preview of which recipient will get the response.
        private void MouseOverTimer_Tick(object sender, EventArgs e)
        {
            // Stops the timer first so the preview appears once per hover. The preview shows the
            // contact of the last button entered.
            MouseOverTimer.Stop();
            MouseOverContact = MouseOverControl.DataContext as Contact;
            ContactPreviewWindow.PreviewContact(MouseOverContact, MouseOverControl);
        }

        private void ContactButton_MouseLeave(object sender, MouseEventArgs e)
        {
            MouseOverTimer.Stop();
            MouseOverTimer.Tick -= MouseOverTimer_Tick;
        }

        /// <summary>
        /// Outlines the thread button of the package now playing, found by comparing its PackageID
        /// with the reader's ID.
        /// </summary>
        private void ThreadButton_Initialized(object sender, EventArgs e)
        {
            Button btnSender = sender as Button;
            if ((btnSender.DataContext as SSPackageListItem).PackageID == this.m_PlayListReader.ID) // Thumb of the current List is outlined
            {
                btnSender.BorderThickness = new System.Windows.Thickness(5, 10, 15, 20);
            }
        }
        #endregion Threading

        private void ThreadList_LostFocus(object sender, RoutedEventArgs e)
        {
            VisualStateManager.GoToState(this, "NormalFrames", true);
        }

        /// <summary>
        /// Works like a thread button click, but from the list. Both players are stopped and the
        /// thread frame button returns to its normal state and unchecks. The selected thread is
        /// then sorted, marked and opened when its folder exists. A sender that is not a ListBox
        /// throws.
        /// </summary>
        private void ThreadList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox lb = sender as ListBox;
            if (!(sender is ListBox))
                throw new Exception("WTF!");

            if (VideoPlayer != null)
            {
                VideoPlayer.Stop();
            }
            if (AudioPlayer != null)
            {
                AudioPlayer.Stop();
            }

            VisualStateManager.GoToState(ThreadFrameButtonControl, "NormalFrames", true);
            ThreadFrameButtonControl.IsChecked = false;

            SSPackageListItem thread = lb.SelectedItem as SSPackageListItem;
            thread.ThreadPackages = ThreadList.DataContext as List<SSPackageListItem>;
            thread.ThreadPackages.Sort(new ReverseSentTimeComparer());
            foreach (SSPackageListItem item in thread.ThreadPackages)
            {
                item.Selected = false;
            }
            thread.Selected = true;

            m_SlidingFrameWindow.Opacity = 0.4;
            if (Directory.Exists(thread.LocalStoragePath))
            {
                m_SlidingFrameWindow.ViewPlaylist(thread);
            }
        }

        /// <summary>
        /// Replaces a thumbnail that failed to load with the default avatar image.
        /// </summary>
        private void ToThumbnail_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            var image = sender as System.Windows.Controls.Image;
            image.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(App.GetImagePath("avatar.jpg")));
        }

        /// <summary>
        /// When the thread frame opens, marks the playing package's entry as selected and leaves
        /// other entries as they are. Nothing happens without a thread list.
        /// </summary>
        private void ThreadFrameButtonControl_Checked(object sender, RoutedEventArgs e)
        {
            List<SSPackageListItem> arrayThreads = ThreadList.DataContext as List<SSPackageListItem>;
            if (arrayThreads == null)
                return;

            foreach (var thread in arrayThreads)
            {
                if (thread.PackageID == this.m_PlayListReader.ID)
                {
                    thread.Selected = true;
                }
            }
        }

        private void btnNext_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }

        private void btnPrevious_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }

        /// <summary>
        /// Handles actions from the done panel. A rating change beeps and moves to the next
        /// package, and an ended ad moves on. "playagain" shrinks the panel and restarts the
        /// playlist at the first item. Anything else shows a not-implemented message.
        /// </summary>
        private void LocalPanelAction(string strAction)
        {
            if (strAction == "rating_changed")
            {
                App.PlaySound("beep");
                btnNext_Click(null, null);
            }
            else if(strAction == "ad_ended")
            {
                btnNext_Click(null, null);
            }
            else if (strAction == "playagain")
            {
                ShrinkPanel(DonePanel);
                m_nMediaIndex = 0;
                PlayMediaItem();
            }
            else
            {
                MessageWindow.ShowMessageWindow(strAction + " not yet implemented");
            }
        }

        /// <summary>
        /// Scales the panel from full size to nothing about its centre over 300 ms, then collapses
        /// it. A new ScaleTransform is installed each time, so the storyboard's property paths
        /// always find one.
        /// </summary>
        public static void ShrinkPanel(FrameworkElement panel)
        {
            Storyboard storyboard = new Storyboard();

            ScaleTransform scaleTransform = new ScaleTransform(1.0, 1.0);
            panel.RenderTransformOrigin = new Point(.5, .5);
            panel.RenderTransform = scaleTransform;

            DoubleAnimation scaleXAnimation = new DoubleAnimation();
            scaleXAnimation.Duration = TimeSpan.FromMilliseconds(300);
            scaleXAnimation.From = 1;
            scaleXAnimation.To = 0;
            storyboard.Children.Add(scaleXAnimation);

            DoubleAnimation scaleYAnimation = new DoubleAnimation();
            scaleYAnimation.Duration = TimeSpan.FromMilliseconds(300);
            scaleYAnimation.From = 1;
            scaleYAnimation.To = 0;
            storyboard.Children.Add(scaleYAnimation);

            Storyboard.SetTargetProperty(scaleXAnimation, new PropertyPath("RenderTransform.ScaleX"));
            Storyboard.SetTarget(scaleXAnimation, panel);
            Storyboard.SetTargetProperty(scaleYAnimation, new PropertyPath("RenderTransform.ScaleY"));
            Storyboard.SetTarget(scaleYAnimation, panel);

            storyboard.Completed += new EventHandler((s, e) => { ShrinkCompleted(storyboard, panel); });

            storyboard.Begin();
        }

        /// <summary>
        /// Installs a fresh unit ScaleTransform, animates both scales to 1 over 300 ms and makes
        /// the panel visible at once. On completion it stays visible and the storyboard is stopped.
        /// </summary>
        public static void GrowPanel(FrameworkElement panel)
        {
            Storyboard storyboard = new Storyboard();

            ScaleTransform scaleTransform = new ScaleTransform(1.0, 1.0);
            panel.RenderTransformOrigin = new Point(.5, .5);
            panel.RenderTransform = scaleTransform;

            DoubleAnimation scaleXAnimation = new DoubleAnimation();
            scaleXAnimation.Duration = TimeSpan.FromMilliseconds(300);
            scaleXAnimation.To = 1;
            storyboard.Children.Add(scaleXAnimation);

            DoubleAnimation scaleYAnimation = new DoubleAnimation();
            scaleYAnimation.Duration = TimeSpan.FromMilliseconds(300);
            scaleYAnimation.To = 1;
            storyboard.Children.Add(scaleYAnimation);

            Storyboard.SetTargetProperty(scaleXAnimation, new PropertyPath("RenderTransform.ScaleX"));
            Storyboard.SetTarget(scaleXAnimation, panel);
            Storyboard.SetTargetProperty(scaleYAnimation, new PropertyPath("RenderTransform.ScaleY"));
            Storyboard.SetTarget(scaleYAnimation, panel);

            storyboard.Completed += new EventHandler((s, e) => { GrowCompleted(storyboard, panel); });

            storyboard.Begin();
            panel.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Stopping the storyboard removes its animated values, so the transform is back at scale 1
        /// while the panel stays collapsed.
        /// </summary>
        private static void ShrinkCompleted(Storyboard storyboard, FrameworkElement panel)
        {
            storyboard.Stop();
            panel.Visibility = Visibility.Collapsed;
        }

        private static void GrowCompleted(Storyboard storyboard, FrameworkElement panel)
        {
            storyboard.Stop();
            panel.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Stops a finished storyboard through its clock controller and rewinds it to the start.
        /// </summary>
        private static void storyboard_Completed(object sender, EventArgs e)
        {
            ClockGroup clockGroup = sender as ClockGroup;
            clockGroup.Controller.Stop();
            clockGroup.Controller.Seek(new TimeSpan(0), TimeSeekOrigin.BeginTime);
        }

        private void Panel_Action(string strAction, EventArgs e)
        {
            LocalPanelAction(strAction);
        }

        /// <summary>
        /// Restores the arrow cursor, closes the overlay window and blanks an initialized YouTube
        /// view, so nothing keeps playing after the control leaves the visual tree.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Restore cursor in case it was hidden during auto-play
            Mouse.OverrideCursor = Cursors.Arrow;

            if (m_YoutubeOverlay != null)
            {
                m_YoutubeOverlay.Close();
            }

            // Stop any audio still playing in the YouTube WebView
            if (_youtubeWebViewInitialized)
            {
                try
                {
                    youtubeWebView.Source = new System.Uri("about:blank");
                }
                catch { }
            }
        }

        public void Resize()
        {
        }

        /// <summary>
        /// Any mouse movement over the grid counts as user activity and brings the controls back.
        /// </summary>
        private void WGrid_MouseMove(object sender, MouseEventArgs e)
        {
            UserAction(false);
        }

        /// <summary>
        /// Shows the referenced playlist address in a message box.
        /// </summary>
        private void ShowReferencedVeam(string strPlaylistURL)
        {
            MessageBox.Show(strPlaylistURL);
        }

        /// <summary>
        /// Opens the YouTube link in the default browser only when it parses as an absolute http or
        /// https address. Anything else is ignored.
        /// </summary>
        private void YoutubeButton_Click(object sender, RoutedEventArgs e)
        {
            Uri youtubeUri;
            if (Uri.TryCreate(YoutubeLink.Text, UriKind.Absolute, out youtubeUri)
                && (youtubeUri.Scheme == Uri.UriSchemeHttp || youtubeUri.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(youtubeUri.AbsoluteUri);
            }
        }

        private void UserControl_Unloaded_1(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Opens the hyperlink's address in a new BrowserPage inside the frame window's page frame.
        /// </summary>
        private void txtUrl_Click(object sender, RoutedEventArgs e)
        {
            BrowserPage browserPage = new BrowserPage();
            string strUrl = urlHyperlink.NavigateUri.ToString();
            m_SlidingFrameWindow.PageFrame.Navigate(browserPage);
            browserPage.Navigate(strUrl);
        }
    }
}
