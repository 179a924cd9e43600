/*
 * Displays one search result taken from the control's DataContext. When the DataContext changes to
 * a resultEntry, it is cached in SearchResult and a change notice is raised for each display
 * property, so bindings re-read the title, date, description, duration and both thumbnails. Each
 * property reads straight from the cached entry and returns placeholder text while none is set.
 * The two ShareToolbarOverlay_OverlayEvent handlers forward an event name through OverlayEvent,
 * together with the DataContext cast to resultEntry.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.ComponentModel;

using static EllaFen.YoutubeSearchV3;

namespace EllaFen
{
    public partial class YoutubeResultsTemplate : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Set only in the DataContext handler, and null there when the DataContext is not a
        /// resultEntry, because the as cast yields null.
        /// </summary>
        private resultEntry SearchResult;

        /// <summary>
        /// CallerMemberName fills in the calling member's name when no name is passed; the
        /// DataContext handler passes each name explicitly.
        /// </summary>
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public YoutubeResultsTemplate()
        {
            InitializeComponent();
        }

        public String Title
        {
            get
            {
                if (SearchResult != null)
                {
                    return SearchResult.title;
                }
                return "SearchResult is null";
            }
        }

        public String PublishDate
        {
            get
            {
                if (SearchResult != null)
                {
                    // Month abbreviations come from the current culture; ToLower puts the month in
                    // lower case, and the day has no leading zero.
                    return SearchResult.published.ToString("MMM d yyyy").ToLower();
                }
                return "SearchResult is null";
            }
        }

        public String Desc
        {
            get
            {
                if (SearchResult != null)
                {
                    return SearchResult.mediaDescription;
                }
                return "SearchResult is null";
            }
        }

        public String Duration
        {
            get
            {
                if (SearchResult != null)
                {
                    return SearchResult.duration;
                }
                return "SearchResult is null";
            }
        }

        public String LoResThumbnail
        {
            get
            {
                if (SearchResult != null)
                {
                    return SearchResult.LoResThumbnail;
                }
                return "SearchResult is null";
            }
        }

        public String HiResThumbnail
        {
            get
            {
                if (SearchResult != null)
                {
                    return SearchResult.HiResThumbnail;
                }
                return "SearchResult is null";
            }
        }

        private void selectedthumb_ImageFailed(object sender, System.Windows.ExceptionRoutedEventArgs e)
        {
        }

        private void ShowOptionsButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void DownloadNowButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void UserControl_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // A null DataContext returns early, so the previous SearchResult and the values
            // already shown stay as they were.
            if (this.DataContext == null)
            {
                return;
            }

            // A non-null DataContext of another type sets SearchResult to null, and every property
            // then returns the placeholder text.
            SearchResult = this.DataContext as resultEntry;

            // NotifyPropertyChanged raises nothing if nothing has subscribed;
            // the element bindings in the XAML normally subscribe first.
            NotifyPropertyChanged("HiResThumbnail");
            NotifyPropertyChanged("LoResThumbnail");
            NotifyPropertyChanged("Title");
            NotifyPropertyChanged("Desc");
            NotifyPropertyChanged("Duration");
            NotifyPropertyChanged("PublishDate");
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }

        #region OverlayHandling

        /// <summary>
        /// The event name plus the result this template shows, which is null when the DataContext
        /// is not a resultEntry.
        /// </summary>
        public delegate void OverlayEventHandler(string strEvent, resultEntry SelectedResult);
        public event OverlayEventHandler OverlayEvent;

        private void ShareToolbarOverlay_OverlayEvent(string strEvent)
        {
            if (OverlayEvent != null)
            {
                // Both overloads send the DataContext rather than SearchResult, and the
                // two-argument overload does not pass param on.
                OverlayEvent(strEvent, this.DataContext as resultEntry);
            }
        }

        private void ShareToolbarOverlay_OverlayEvent(string strEvent, object param)
        {
            if (OverlayEvent != null)
            {
                OverlayEvent(strEvent, this.DataContext as resultEntry);
            }
        }

        #endregion
    }
}
