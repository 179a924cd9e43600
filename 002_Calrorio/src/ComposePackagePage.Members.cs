/*
 * Handles events from the ask page and holds static data for the compose page. AskPage_SpeechEvent
 * switches on the event name: "ask" merges the ask page's text into the tag box and returns the
 * sliding frame to this page, "close" only returns, and the voice and country events save the
 * choice as user settings. The service names, file extension lists, attachment counter and
 * first-run flag are static, so every instance of the page shares them.
 */
using Google.Apis.Gmail.v1;
using Google.Apis.Util.Store;
using Google.Apis.YouTube.v3;
using Google.Apis.YouTube.v3.Data;
using H.NotifyIcon; // H.NotifyIcon.Wpf serves the Hardcodet TaskbarIcon API under this namespace
using SpeechLibrary;
using TelmeTo;
using TelmeTo.ServiceReference;
using System;
using System.CodeDom;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Speech.Recognition;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using MimeKit;
using System.Diagnostics.Eventing.Reader;
using System.Web;
using System.Windows.Interop;
using Forms = System.Windows.Forms;

namespace Calrorio
{
    public partial class ComposePackagePage : Page
    {
        public delegate void PostStatusEventHandler(string strStatus);

        /// <summary>
        /// The case-insensitive comparer lets "YouTube" or "YOUTUBE" match "youtube".
        /// </summary>
        private static readonly HashSet<string> SocialMediaServiceNames =
        new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "instagram", "youtube", "vimeo", "twitter", "facebook", "reddit"
        };

        private static int LastAttachmentCount = 0;
        private static bool bFirst = true;
        private static readonly string[] VideoExtensions = { ".mp4", ".wmv", ".avi", ".mov", ".mts", ".mkv", ".webm", ".flv" };
        private static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".webp" };

        /// <summary>
        /// Event names outside the four cases are ignored, and value is read only by "voicechanged"
        /// and "countrychanged".
        /// </summary>
        private void AskPage_SpeechEvent(string speechevent, object value)
        {
            switch (speechevent)
            {
                case "ask":
                    // With no ask page or empty text, nothing happens, not even navigation back to
                    // this page.
                    if (_askPage != null && !string.IsNullOrEmpty(_askPage.Text))
                    {
                        // Copy value BEFORE dispatching to UI thread
                        string resultText = _askPage.Text;

                        // Invoke runs the block on the UI thread and waits for it, since Tagger
                        // and the frame are UI objects.
                        this.Dispatcher.Invoke(() =>
                        {
                            // Use the captured variable, NOT _askPage.Text
                            if (string.IsNullOrEmpty(Tagger.Text) || Tagger.Text == Tagger.DefaultTag)
                            {
                                // An empty box or one holding only the default tag is replaced, so
                                // the default tag followed by "hello" becomes "hello".
                                Tagger.Text = resultText;
                            }
                            else
                            {
                                // Otherwise the text is appended after a space: "red car" plus
                                // "blue" gives "red car blue".
                                Tagger.Text += " " + resultText;
                            }

                            m_SlidingFrameWindow.NavigatePage(this);
                            UpdateHeaders();
                        });
                    }
                    break;

                case "close":
                    this.Dispatcher.Invoke(() =>
                    {
                        m_SlidingFrameWindow.NavigatePage(this);
                    });
                    break;

                case "voicechanged":
                    // If value is not a VoiceViewModel or has no short name, the saved voice is
                    // left unchanged.
                    var voiceShortname = (value as VoiceViewModel)?.ShortName;
                    if (!string.IsNullOrEmpty(voiceShortname))
                    {
                        App.SaveUserSetting("Voice", voiceShortname);
                    }
                    break;

                case "countrychanged":
                    var voiceCountry = (value as CountryFlagViewModel)?.Country;
                    // Unlike the voice case, the country goes to SaveUserSetting without a null
                    // check.
                    App.SaveUserSetting("VoiceCountry", voiceCountry);
                    break;
            }
        }
        private class ThumbnailOption
        {
            public BitmapImage ImageSource { get; set; }
            public string Path { get; set; }
        }

        private void ReturnToPage()
        {
            m_SlidingFrameWindow.NavigatePage(this);
        }


    }
}
