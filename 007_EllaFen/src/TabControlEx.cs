using System.Windows.Controls;

namespace Calrorio.Controls
{
    /// <summary>
    /// The tab control that the program's wizard pages style (EditUserChannelPage.xaml maps it to this assembly).
    /// </summary>
    public class TabControlEx : TabControl
    {
    }
}
