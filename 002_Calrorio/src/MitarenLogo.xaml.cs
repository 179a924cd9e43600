/*
 * A reusable logo control with four boolean dependency properties that markup can set or bind:
 * IsSolutions, IsTagLineVisible, IsLighthouseVisible and IsStacked. Each CLR property reads its
 * value through GetValue, and all but IsSolutions write through SetValue, so WPF's property system
 * stores the values and handles binding, styling and animation. All four registrations share one
 * static change callback, which WPF invokes whenever any of them changes. The constructor loads
 * the XAML first and then calls that callback once directly, with empty event arguments.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for MitarenLogo.xaml
    /// </summary>
    [Designer("System.Windows.Forms.Design.ParentControlDesigner, System.Design",
    typeof(System.ComponentModel.Design.IDesigner))]

    public partial class MitarenLogo : UserControl
    {
        /// <summary>
        /// Defaults to false, so the control starts without the solutions state until markup or
        /// code sets it.
        /// </summary>
        public static readonly DependencyProperty IsSolutionsProperty =
            DependencyProperty.Register("IsSolutions", typeof(bool),
              typeof(MitarenLogo), new PropertyMetadata(false,
                 new PropertyChangedCallback(PropertyChanged)));

        /// <summary>
        /// Defaults to false; the tag line is off unless it is enabled explicitly.
        /// </summary>
        public static readonly DependencyProperty IsTagLineVisibleProperty =
            DependencyProperty.Register("IsTagLineVisible", typeof(bool),
              typeof(MitarenLogo), new PropertyMetadata(false,
                 new PropertyChangedCallback(PropertyChanged)));

        /// <summary>
        /// Unlike the first two properties, this one defaults to true.
        /// </summary>
        public static readonly DependencyProperty IsLighthouseVisibleProperty =
            DependencyProperty.Register("IsLighthouseVisible", typeof(bool),
              typeof(MitarenLogo), new PropertyMetadata(true,
                 new PropertyChangedCallback(PropertyChanged)));


        /// <summary>
        /// Defaults to true, so the stacked layout applies unless it is turned off.
        /// </summary>
        public static readonly DependencyProperty IsStackedProperty =
                DependencyProperty.Register("IsStacked", typeof(bool),
                  typeof(MitarenLogo), new PropertyMetadata(true,
                     new PropertyChangedCallback(PropertyChanged)));

        public MitarenLogo()
        {
            this.InitializeComponent();
            // The call comes after InitializeComponent so that named XAML elements exist by the
            // time the callback runs.
            PropertyChanged(this, new DependencyPropertyChangedEventArgs());

        }

        public bool IsSolutions
        {
            get
            {
                return (bool)GetValue(IsSolutionsProperty);
            }
            set
            {
            }
        }

        public bool IsTagLineVisible
        {
            get
            {
                return (bool)GetValue(IsTagLineVisibleProperty);
            }
            set
            {
                SetValue(IsTagLineVisibleProperty, value);
            }
        }

        public bool IsLighthouseVisible
        {
            get
            {
                return (bool)GetValue(IsLighthouseVisibleProperty);
            }
            set
            {
                SetValue(IsLighthouseVisibleProperty, value);
            }
        }

        public bool IsStacked
        {
            get
            {
                return (bool)GetValue(IsStackedProperty);
            }
            set
            {
                SetValue(IsStackedProperty, value);
            }
        }

        static void PropertyChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {

        }
    }
}
