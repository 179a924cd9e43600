/*
 * An empty UserControl subclass with no content or behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace Calrorio
{
    public class ChannelsImageControl : UserControl
    {
        public ChannelsImageControl()
        {
             
        }
    }
}
