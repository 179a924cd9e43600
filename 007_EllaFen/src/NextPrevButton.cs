/*
 * A button that shows either a next arrow or a previous arrow, chosen by its header text, and is
 * visible only while it has a data context. Host commands move its content panel in and out:
 * "inactivity" plays the FlyOut storyboard and "mediafinished" plays FlyIn. Both storyboards are
 * found as resources and aimed at ContentPanel before they start. An overlay colour is kept as a
 * dependency property, and PropertyChanged is raised when that colour changes through its CLR
 * wrapper.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace EllaFen
{
    /// <summary>
    /// Interaction logic for NextPrevButton.xaml
    /// </summary>
    public partial class NextPrevButton : System.Windows.Controls.Button, System.Windows.Markup.IComponentConnector, INotifyPropertyChanged
    {
        public string Header
        {
            get { return this.txtHeader.Text; }
            set
            {
                // The match ignores case, so "Next" or "NEXT" shows the Next arrow. Any other
                // text, such as "Prev" or "Back", shows the Prev arrow instead.
                if (value.ToLower() == "next")
                {
                    this.Prev.Visibility = Visibility.Collapsed;
                    this.Next.Visibility = Visibility.Visible;
                }
                else
                {
                    this.Prev.Visibility = Visibility.Visible;
                    this.Next.Visibility = Visibility.Collapsed;
                }
                this.txtHeader.Text = value;
            }
        }

        public static readonly DependencyProperty OverlayBackgroundColorProperty =
        DependencyProperty.Register("OverlayBackgroundColor", typeof(Color), typeof(NextPrevButton),
            new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        public NextPrevButton()
        {
            this.InitializeComponent();
            // The button starts hidden. It becomes visible only when the DataContextChanged
            // handler below sees a non-null data context.
            this.Visibility = Visibility.Collapsed;
            this.DataContextChanged += NextPrevButton_DataContextChanged;
        }

        /// <summary>
        /// Unknown commands are ignored. The method returns true for every command, whether or not
        /// it acted on it.
        /// </summary>
        public bool HandleCommand(string strCommand)
        {
            switch (strCommand)
            {
                case "inactivity":
                    StartStoryBoard("FlyOut", this.ContentPanel);
                    break;
                case "mediafinished":
                    StartStoryBoard("FlyIn", this.ContentPanel);
                    break;
            }
            return true;
        }

        /// <summary>
        /// Visibility follows the data context: a null context collapses the button, and any other
        /// value shows it.
        /// </summary>
        private void NextPrevButton_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext == null)
            {
                this.Visibility = Visibility.Collapsed;
                return;
            }
            this.Visibility = Visibility.Visible;
        }

        public Color OverlayBackgroundColor
        {
            get { return (Color)GetValue(OverlayBackgroundColorProperty); }
            set
            {
                // Bindings and direct SetValue calls write the dependency property without going
                // through this wrapper, so they do not raise PropertyChanged. Setting the same
                // colour again raises nothing.
                if (value != (Color)GetValue(OverlayBackgroundColorProperty))
                {
                    SetValue(OverlayBackgroundColorProperty, value);
                    OnPropertyChanged(new PropertyChangedEventArgs("OverlayBackgroundColor"));
                }
            }
        }

        #region INotifyPropertyChanged implementation

        /// <summary>Event that is raised when a property is changed on the business object.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raises the <see cref="PropertyChanged"/> event.</summary>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }
        #endregion

        private void Avatar_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
        }


        /// <summary>
        /// FindResource looks in this control's resources first, then in its ancestors and the
        /// application resources. When a target is given, the storyboard is re-aimed at it before
        /// Begin. When the target is null, the storyboard keeps the targets it already had.
        /// </summary>
        void StartStoryBoard(string strStoryBoard, DependencyObject target = null)
        {
            var sb = this.FindResource(strStoryBoard) as Storyboard;
            if (target != null)
                Storyboard.SetTarget(sb, target);
            sb.Begin();
        }
    }
}
