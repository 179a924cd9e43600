/*
 * Wraps each open SlidingFrameWindow as a bindable list item and turns tray or menu command
 * strings into application actions. An OpenWindow copies the window's status and title text when
 * built and again on each Update call, and carries colours, selection and an index label, raising
 * PropertyChanged so bound views refresh. A parameterless OpenWindow is a "Create New Veam"
 * placeholder with no backing window. PackageComboTemplateSelector picks the item template from
 * the container and from that placeholder flag. ShowMessageCommand matches its parameter text
 * case-insensitively against fixed command names, and shows a notification balloon when the
 * parameter is missing or unknown.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;


namespace Calrorio
{
    /// <summary>
    /// An ObservableCollection raises collection-changed notifications on add and remove, so views
    /// bound to it pick up new or closed windows.
    /// </summary>
    public class OpenWindows : ObservableCollection<OpenWindow> { }

    public class OpenWindow : Control, INotifyPropertyChanged
    {

       public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// True only when the parameterless constructor is used; the template selector reads it to
        /// choose the create-new template.
        /// </summary>
        public bool IsCreateNewPlaceholder{ get; set; }

        /// <summary>
        /// Null for the placeholder, so Update must not be called on a placeholder because it reads
        /// this field directly.
        /// </summary>
        public SlidingFrameWindow SlidingWindow;
        private string m_strStatus = "no status";
        private string? m_title;

        public OpenWindow(SlidingFrameWindow window) :base()
        {
            SlidingWindow = window;
            // Copies the window's text right away so bindings show real values from the first
            // layout.
            Update();
        }

        /// <summary>
        /// Builds the placeholder entry; its title stays fixed because there is no window to
        /// refresh it from.
        /// </summary>
        public OpenWindow() : base()
        {
            IsCreateNewPlaceholder = true;
            m_title = "Create New Veam";
        }

        private string m_strIndexLabel = "";
        private Color m_BaseForegroundColor;
        private Color m_BaseBackgroundColor;
        private bool m_bSelected;

        public Color BaseForegroundColor
        {
            get { return m_BaseForegroundColor; }
            set
            {
                m_BaseForegroundColor = value;
                // Also stores the colour in this control's own resource dictionary under the
                // property's name, besides raising the change notification.
                this.Resources["BaseForegroundColor"] = value;
                OnPropertyChanged(new PropertyChangedEventArgs("BaseForegroundColor"));
            }
        }
        public Color BaseBackgroundColor
        {
            get { return m_BaseBackgroundColor; }
            set 
            { 
                m_BaseBackgroundColor = value;
                this.Resources["BaseBackgroundColor"] = value;
                OnPropertyChanged(new PropertyChangedEventArgs("BaseBackgroundColor"));

            }
        }

        public bool Selected
        {
            get { return m_bSelected; }
            set
            {
                m_bSelected = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Selected"));
            }
        }

        /// <summary>
        /// Call again whenever the window's status or title changes. Status raises its own
        /// notification through its setter, but the Title setter raises none, so the notification
        /// for Title is raised here.
        /// </summary>
        public void Update()
        {
            Status = SlidingWindow.StatusText;
            Title = SlidingWindow.TitleBarText;
            OnPropertyChanged(new PropertyChangedEventArgs("Title"));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                  PropertyChanged(this, e);
            }
            return;
        }

        /// <summary>
        /// Null or empty text reads back as "no title"; for example, an empty TitleBarText shows
        /// "no title" instead of a blank entry.
        /// </summary>
        public string? Title
        {
            get { 
                if(string.IsNullOrEmpty(m_title))
                    return "no title";
                return m_title; 
            }
            set
            {
                m_title = value;
            }
        }

        public string Status
        {
            get { return m_strStatus; }
            set
            {
                m_strStatus = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Status"));
            }
        }

        public string? IndexLabel
        {
            get
            {
                return m_strIndexLabel;
            }
            set
            {
                // Raises the event only on a real change, so setting the same label twice notifies
                // once.
                if (m_strIndexLabel != value)
                {
                    m_strIndexLabel = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IndexLabel"));
                }
            }
        }

        
    }

    class PackageComboTemplateSelector : DataTemplateSelector
    {

        #region DataTemplateSelector Members

        /// <summary>
        /// A null item, or a container that is not a FrameworkElement, gets no template.
        /// FindResource searches up from the container and throws when the key is missing.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item == null)
                return null;

            FrameworkElement element = container as FrameworkElement;
            if (element != null)
            {
                // Content in the ComboBox's own selection box has the ComboBox as templated
                // parent, while dropdown entries are templated by their item containers, so only
                // the closed box uses the collapsed template.
                if (element.TemplatedParent is ComboBox)
                {
                    return element.FindResource("CollapsedOpenWindowItemTemplate") as DataTemplate;

                }
                else
                {
                    if (item is OpenWindow)
                    {
                        OpenWindow w = item as OpenWindow;

                        if (w.IsCreateNewPlaceholder)
                            return element.FindResource("CreateNewVeamItemTemplate") as DataTemplate;
                        else
                            return element.FindResource("OpenWindowItemTemplate") as DataTemplate;
                    }
                    else
                    {
                        // Items that are not OpenWindow fall back to the normal window template.
                        return element.FindResource("OpenWindowItemTemplate") as DataTemplate;
                    }

                }
            }

           
            return null;
        }
        #endregion DataTemplateSelector Members
    }

    public class ShowMessageCommand : ICommand
    {
        #region ICommand Members

        /// <summary>
        /// A null parameter shows a five-second balloon and returns before the main window is
        /// touched; any other parameter first calls Max on the main window and is then dispatched.
        /// </summary>
        public void Execute(object parameter)
        {
            NewMessageNotification notification = new NewMessageNotification();
            
            if (parameter == null)
            {
                notification.txtMessage.Text = "no parameters attached to menu command";
                App.ShowCustomBalloon(notification, System.Windows.Controls.Primitives.PopupAnimation.Slide, 5000);
                return;
            }

            App.MainAppWindow.Max();

            string strParameter = parameter.ToString();



            // Matching is case-insensitive, but the text passed on keeps its casing: "Video"
            // matches "video" and NewPackage receives "Video".
            switch (strParameter.ToLower())
            {
                case "video":
                case "voice":
                case "photo":
                case "files":
                case "photos":
                case "multimedia":
                    App.MainAppWindow.NewPackage(strParameter);
                    break;
                case "screenshot":
                case "recordscreen":
                    // Opens a Multimedia package, then runs the lower-cased command on the
                    // returned page; the null-conditional call skips this when no page comes back.
                    ComposePackagePage win = App.MainAppWindow.NewPackage("Multimedia");
                    win?.RunCommand(strParameter.ToLower());
                    break;
                case "settings":
                    App.MainAppWindow.FrameNavigate(App.SettingsPage, true);
                    App.SettingsPage.SetTabAndPageToReturnTo(App.FoldersPage);
                    break;
                case "status":
                    App.MainAppWindow.FrameNavigate(App.StatusPage, true);
                    App.SettingsPage.SetTabAndPageToReturnTo(App.FoldersPage);
                    break;
                case "folders":
                    App.MainAppWindow.RunCommand("folders");
                    break;
                case "leftclicktrayicon":
                case "doubleclicktrayicon":
                    App.MainAppWindow.TrayIconClicked();
                    break;
                // Both names close the app with the prompt flag set; only "exitnoprompt" passes
                // false.
                case "exitwithprompt":
                case "exit":
                    App.CloseApp(true);
                    break;
                case "exitnoprompt":
                    App.CloseApp(false);
                    break;
                // Unknown names play the error sound and show the received text in the balloon.
                default:
                    notification.txtMessage.Text = "Unhandled: " + strParameter;
                    App.PlaySound("error");
                    App.ShowCustomBalloon(notification, System.Windows.Controls.Primitives.PopupAnimation.Slide, 5000);
                    break;
            }
           
        }

        /// <summary>
        /// The command can always run; CanExecuteChanged is never raised.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler? CanExecuteChanged;

        #endregion ICommand Members
    }
}
