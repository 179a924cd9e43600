/*
 * Picks the data template for a channel package entry from its download state, looking each
 * template up by key in the container's resources. The checks run in a fixed order, so the first
 * true flag wins.
 */
using System.Windows;
using System.Windows.Controls;
using TelmeTo;

namespace Calrorio
{
    public class ChannelItemTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Anything other than a package entry gets null, which leaves WPF's default template
            // in place.
            if (item != null && item is SSPackageListItem)
            {
                SSPackageListItem SSitem = item as SSPackageListItem;
                FrameworkElement element = container as FrameworkElement;

                if (SSitem.FullDownload)
                {
                    return element.FindResource("LocalChannelPackageTemplate") as DataTemplate;
                }
                else if (SSitem.CurrentlyDownloading)
                {
                    return element.FindResource("DownloadingPackageListTemplate") as DataTemplate;
                }
                else
                {
                    return element.FindResource("OnlineChannelPackageTemplate") as DataTemplate;
                }

            }

            return null;
        }
    }
}
