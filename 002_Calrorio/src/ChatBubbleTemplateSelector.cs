using System.Windows;
using System.Windows.Controls;

namespace Calrorio
{
    /// <summary>
    /// Picks the chat list's template by message type from the page's resources: VeamLinkTemplate,
    /// CallRequestTemplate, and ChatBubbleTemplate for every other message.
    /// </summary>
    public class ChatBubbleTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var message = item as ChatMessageViewModel;
            var element = container as FrameworkElement;
            if (message == null || element == null)
                return base.SelectTemplate(item, container);

            string key = message.Type == ChatMessageType.VeamLink ? "VeamLinkTemplate"
                : message.Type == ChatMessageType.CallRequest ? "CallRequestTemplate"
                : "ChatBubbleTemplate";
            return element.TryFindResource(key) as DataTemplate;
        }
    }
}
