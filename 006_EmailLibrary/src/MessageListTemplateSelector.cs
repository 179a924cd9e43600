using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace EmailLibrary
{
    /// <summary>
    /// Template selector that chooses between Compact, Detailed, and List views based on current view mode.
    /// </summary>
    public class MessageListTemplateSelector : DataTemplateSelector
    {
        public DataTemplate CompactTemplate { get; set; }
        public DataTemplate DetailedTemplate { get; set; }
        public DataTemplate ListTemplate { get; set; }
        
        /// <summary>
        /// Current view mode: "Detailed", "Compact", or "List"
        /// </summary>
        public static string CurrentViewMode { get; set; } = "List";
        
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item == null)
                return null;
            
            // Any value other than "Compact" or "List", including null, falls back to the detailed
            // template.
            return CurrentViewMode switch
            {
                "Compact" => CompactTemplate,
                "List" => ListTemplate,
                _ => DetailedTemplate
            };
        }
    }
}
