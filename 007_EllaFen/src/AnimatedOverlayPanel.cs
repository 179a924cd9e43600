using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace EllaFen
{
    /// <summary>
    /// An overlay that fades in on activity and fades out when inactive or left. Its parts are found
    /// by Uid; window commands ("close", "minimize", "maximize", "restore") go to WindowToSetStateOn
    /// unless a StateChange handler cancels them.
    /// </summary>
    public class AnimatedOverlayPanel : ContentControl
    {
        public delegate void StateChangeHandler(string strState, ref bool bCancel);
        public event StateChangeHandler StateChange;

        public Window WindowToSetStateOn { get; set; }

        public Storyboard MouseDownAnimation { get; set; }
        public Storyboard MouseLeaveAnimation { get; set; }
        public Storyboard InactivityAnimation { get; set; }

        public AnimatedOverlayPanel()
        {
            MouseDownAnimation = Fade(1.0, TimeSpan.Zero, 0.2);
            MouseLeaveAnimation = Fade(0.0, TimeSpan.FromSeconds(3), 1.0);
            InactivityAnimation = Fade(0.0, TimeSpan.FromSeconds(3), 1.0);
        }

        Storyboard Fade(double to, TimeSpan begin, double seconds)
        {
            DoubleAnimation animation = new DoubleAnimation(to, TimeSpan.FromSeconds(seconds));
            Storyboard.SetTargetProperty(animation, new PropertyPath(OpacityProperty));
            Storyboard storyboard = new Storyboard { BeginTime = begin };
            storyboard.Children.Add(animation);
            return storyboard;
        }

        void Begin(Storyboard storyboard)
        {
            if (storyboard != null && storyboard.BeginTime != null)
                storyboard.Begin(this, true);
        }

        void Show()
        {
            BeginAnimation(OpacityProperty, null);
            Opacity = 1.0;
        }

        protected override void OnPreviewMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            Begin(MouseDownAnimation);
        }

        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            Show();
        }

        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            Begin(MouseLeaveAnimation);
        }

        /// <summary>
        /// Finds the element with this Uid in the panel's content, else anywhere in the window (or
        /// tree) the panel sits in: callers also ask for parts set beside the panel.
        /// </summary>
        public UIElement GetElementByUid(string strUid)
        {
            DependencyObject root = this;
            while (LogicalTreeHelper.GetParent(root) != null)
                root = LogicalTreeHelper.GetParent(root);
            return FindByUid(Content as DependencyObject, strUid) ?? FindByUid(root, strUid);
        }

        static UIElement FindByUid(DependencyObject parent, string strUid)
        {
            if (parent == null)
                return null;
            UIElement element = parent as UIElement;
            if (element != null && element.Uid == strUid)
                return element;
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                UIElement found = FindByUid(child as DependencyObject, strUid);
                if (found != null)
                    return found;
            }
            return null;
        }

        public bool HandleCommand(string strCommand, object param = null)
        {
            switch (strCommand)
            {
                case "activity":
                    Show();
                    Begin(InactivityAnimation);
                    return true;
                case "inactivity":
                    Begin(InactivityAnimation);
                    return true;
                case "ended":
                case "paused":
                    Show();
                    return true;
                case "close":
                case "minimize":
                case "maximize":
                case "restore":
                    bool bCancel = false;
                    StateChange?.Invoke(strCommand, ref bCancel);
                    if (bCancel || WindowToSetStateOn == null)
                        return true;
                    if (strCommand == "close")
                        WindowToSetStateOn.Close();
                    else
                        WindowToSetStateOn.WindowState = strCommand == "minimize" ? WindowState.Minimized
                            : strCommand == "maximize" ? WindowState.Maximized : WindowState.Normal;
                    return true;
            }
            return false;
        }
    }
}
