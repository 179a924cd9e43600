/*
 * Puts a right-aligned row of seven command buttons at the top of an AnimatedOverlayPanel. A click
 * reads the command string from the button's Tag and first offers it to HandleCommand. Only when
 * that returns false is the command raised through OverlayEvent, with the command string as sender
 * and null as the arguments.
 */
using System.Windows;
using System.Windows.Controls;

namespace EllaFen
{
    /// <summary>
    /// The player's top overlay: playlist buttons (previous, play, pause, next) raised as
    /// OverlayEvent, and the window's minimize, maximize and close buttons.
    /// </summary>
    public class TopPlaylistOverlay : AnimatedOverlayPanel
    {
        public event OverlayEventHandler OverlayEvent;

        public TopPlaylistOverlay()
        {
            VerticalAlignment = VerticalAlignment.Top;
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            foreach (string command in new[] { "previous", "play", "pause", "next", "minimize", "maximize", "close" })
            {
                Button button = new Button { Tag = command, Content = command, Margin = new Thickness(2), Padding = new Thickness(4, 0, 4, 0) };
                button.Click += (s, e) =>
                {
                    // The Tag is the same string as the button's caption, so each command name is
                    // both what the user sees and what handlers receive.
                    string strCommand = (string)((Button)s).Tag;
                    if (!HandleCommand(strCommand))
                        OverlayEvent?.Invoke(strCommand, null);
                };
                buttons.Children.Add(button);
            }
            Content = buttons;
        }
    }
}
