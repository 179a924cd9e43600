using TelmeTo.ServiceReference;
using System.Windows;
using System.Windows.Controls;
namespace Calrorio
{
    public class SharedPartiesTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;

            // Contacts and TelmeTo users share the recipient template; any other item, or null,
            // gets null so WPF falls back to its default presentation.
            if (item != null && item is Contact)
            {
                // FindResource searches up from the container to application resources and throws
                // if the key is missing.
                return element.FindResource("EmailRecipientTemplate") as DataTemplate;
            }
            else if (item != null && item is TelmeToUser)
            {
                return element.FindResource("EmailRecipientTemplate") as DataTemplate;
            }
            else if (item != null && item is ShareOption)
            {
                return element.FindResource("ShareOptionTemplate") as DataTemplate;
            }
            else if (item != null && item is TelmeToChannel)
            {
                return element.FindResource("ChannelTemplate") as DataTemplate;
            }
            return null;
        }
    }
}
