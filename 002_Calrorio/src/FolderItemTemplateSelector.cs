/*
 * Picks the data template for a package entry in a folder list. It tests the entry's state flags
 * in a fixed order and looks each template up by key in the container's resources, so the first
 * match wins.
 */
using System.Windows;
using System.Windows.Controls;
using TelmeTo;

namespace Calrorio
{
    public class FolderItemTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item != null && item is SSPackageListItem)
            {
            
                SSPackageListItem SSitem = item as SSPackageListItem;
                FrameworkElement element = container as FrameworkElement;

                // Order matters here. An entry that is both sent and downloading shows as sent,
                // and a fully downloaded entry with a non-empty reason not to download shows as
                // not downloaded.
                if (SSitem.Sent)
                {
                    return element.FindResource("SentPackageListTemplate") as DataTemplate;
                }
                else if (SSitem.CurrentlyDownloading)
                {
                    return element.FindResource("DownloadingPackageListTemplate") as DataTemplate;
                }
                else if (SSitem.TextOnlyReply)
                {
                    return element.FindResource("TextOnlyTemplate") as DataTemplate;
                }
                else if (!string.IsNullOrEmpty(SSitem.ReasonToNotDownload))
                {
                    return element.FindResource("NotDownloadedPackageListTemplate") as DataTemplate;
                }
                else if (SSitem.FullDownload)
                {
                    return element.FindResource("FullyDownloadedPackageListTemplate") as DataTemplate;
                }
                else
                {


                    // Entries with none of the flags set share the not-downloaded template.
                    return element.FindResource("NotDownloadedPackageListTemplate") as DataTemplate;

                }

            }
            return null;
        }
    }
}
