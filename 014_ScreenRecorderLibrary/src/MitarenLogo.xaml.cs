/*
 * Code-behind for a WPF user control that exposes four boolean dependency properties. Each
 * property is registered with its own default value, and all four share one static change callback
 * that WPF invokes on the affected instance.
 */
using System.Windows;
using System.Windows.Controls;

namespace ScreenRecorderLibrary
{
    /// <summary>
    /// Interaction logic for MitarenLogo.xaml
    /// </summary>
    public partial class MitarenLogo : System.Windows.Controls.UserControl
    {
        public MitarenLogo()
        {
            // Builds the control's content from its XAML; this must run before code touches any
            // named element.
            InitializeComponent();
            PropertyChanged(this, default(DependencyPropertyChangedEventArgs));
        }

        /// <summary>
        /// Registered as "IsSolutions" with default false; changes are routed to the shared
        /// PropertyChanged callback.
        /// </summary>
        public static readonly DependencyProperty IsSolutionsProperty = DependencyProperty.Register(
         "IsSolutions", typeof(bool), typeof(MitarenLogo),
         new PropertyMetadata(false, PropertyChanged));

        public bool IsSolutions
        {
            // Reads from the dependency property store, so values from bindings, styles or
            // SetValue calls are what it returns.
            get { return (bool)GetValue(IsSolutionsProperty); }
            set { }
        }

        public static readonly DependencyProperty IsTagLineVisibleProperty = DependencyProperty.Register(
         "IsTagLineVisible", typeof(bool), typeof(MitarenLogo),
         new PropertyMetadata(false, PropertyChanged));

        public bool IsTagLineVisible
        {
            get { return (bool)GetValue(IsTagLineVisibleProperty); }
            set { SetValue(IsTagLineVisibleProperty, value); }
        }

        /// <summary>
        /// Unlike the first two properties, this one and IsStacked default to true.
        /// </summary>
        public static readonly DependencyProperty IsLighthouseVisibleProperty = DependencyProperty.Register(
         "IsLighthouseVisible", typeof(bool), typeof(MitarenLogo),
         new PropertyMetadata(true, PropertyChanged));

        public bool IsLighthouseVisible
        {
            get { return (bool)GetValue(IsLighthouseVisibleProperty); }
            set { SetValue(IsLighthouseVisibleProperty, value); }
        }

        public static readonly DependencyProperty IsStackedProperty = DependencyProperty.Register(
         "IsStacked", typeof(bool), typeof(MitarenLogo),
         new PropertyMetadata(true, PropertyChanged));

        public bool IsStacked
        {
            get { return (bool)GetValue(IsStackedProperty); }
            set { SetValue(IsStackedProperty, value); }
        }

        /// <summary>
        /// WPF passes the changed control as d, and the old and new values in e.
        /// </summary>
        static void PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

        }
    }
}
