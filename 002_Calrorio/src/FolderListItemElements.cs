/*
 * Code-behind for a list item's visual elements. It exposes a bindable MouseOver flag whose setter
 * shows the play-icon overlay at full opacity when true and half opacity when false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using TelmeTo;
using DesktopBridge;
using Microsoft.Expression.Interactivity;
using Microsoft.Expression.Interactivity.Core;
using System.Windows.Controls.Primitives;

namespace Calrorio
{
    public partial class FolderListItemElements : UserControl
    {
        public bool MouseOver
        {
            get { return (bool)GetValue(MouseOverProperty); }
            // The opacity change runs only when the flag is set through this property. A binding,
            // style or direct SetValue call updates the value without changing the overlay.
            set
            {
                if (value)
                {
                    PlayIconOverlay.Opacity = 1;
                }
                else
                {
                    PlayIconOverlay.Opacity = .5;
                }
                SetValue(MouseOverProperty, value);
            }
        }
        /// <summary>
        /// No metadata is given, so the default is false and there is no change callback.
        /// </summary>
        public static DependencyProperty MouseOverProperty = DependencyProperty.Register("MouseOver", typeof(bool), typeof(FolderListItemElements));
               
        public FolderListItemElements()
        {
            this.InitializeComponent();
        }
        
    }
}
