/*
 * An overlay control that slides in and out by running storyboards stored as resources, chosen
 * either by a full-screen flag or by a command string. Clicks on its inner button are passed on
 * through ButtonClicked with the original sender and arguments. OverlayBackgroundColor is a
 * dependency property whose CLR setter also raises INotifyPropertyChanged, but only when the value
 * actually changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.ComponentModel;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for FlyInPlayerTextOverlay.xaml
    /// </summary>
    public partial class FlyInPlayerTextOverlay : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        public static readonly DependencyProperty OverlayBackgroundColorProperty =
        DependencyProperty.Register("OverlayBackgroundColor", typeof(Color), typeof(FlyInPlayerTextOverlay),
            new FrameworkPropertyMetadata(null));

        public Color OverlayBackgroundColor
        {
            get { return (Color)GetValue(OverlayBackgroundColorProperty); }
            // Equal values are ignored, so setting the same colour twice raises no
            // PropertyChanged. Writes that go straight through SetValue, such as bindings, skip
            // this wrapper and raise no event.
            set
            {
                if (value != (Color)GetValue(OverlayBackgroundColorProperty))
                {
                    SetValue(OverlayBackgroundColorProperty, value);
                    this.OnPropertyChanged(new PropertyChangedEventArgs("OverlayBackgroundColor"));
                }
            }
        }

        public FlyInPlayerTextOverlay()
        {
            InitializeComponent();
        }

        public delegate void ButtonEventHandler(object sender, RoutedEventArgs e);

        /// <summary>
        /// Handlers receive the inner button as sender, not this overlay.
        /// </summary>
        public event ButtonEventHandler ButtonClicked;

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (ButtonClicked != null)
            {
                ButtonClicked(sender, e);
            }
        }

        /// <summary>
        /// Entering full screen flies the overlay out; leaving it flies the overlay back in.
        /// </summary>
        public void FullScreen(bool bFull)
        {
            if (bFull)
            {
                this.StartStoryBoard("FlyOut");
            }
            else
            {
                this.StartStoryBoard("FlyIn");
            }
        }
        /// <summary>
        /// The storyboard is looked up by key through the resource tree, starting at this control.
        /// When target is given, the storyboard is retargeted before it starts; every call in this
        /// class leaves target null.
        /// </summary>
        private void StartStoryBoard(string strStoryBoard, DependencyObject target = null)
        {
            var sb = this.FindResource(strStoryBoard) as Storyboard;
            if (target != null)
            {
                Storyboard.SetTarget(sb, target);
            }
            sb.Begin();
        }

        /// <summary>
        /// "useraction" flies the overlay in and leaves it there. "nouseraction", "hide" and "show"
        /// each run FlyInAndOut. Any other string runs no animation. In every case the command text
        /// is shown in txtCommand and true is returned.
        /// </summary>
        public bool HandleCommand(string strCommand)
        {
            switch (strCommand)
            {
                case "nouseraction":
                    StartStoryBoard("FlyInAndOut");
                    break;
                case "useraction":
                    StartStoryBoard("FlyIn");
                    break;
                case "hide":
                    StartStoryBoard("FlyInAndOut");
                    break;
                case "show":
                    StartStoryBoard("FlyInAndOut");
                    break;
                default:
                    break;
            }
            this.txtCommand.Text = strCommand;
            return true;
        }
    }
}
