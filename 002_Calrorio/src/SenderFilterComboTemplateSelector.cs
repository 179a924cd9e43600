/*
 * Chooses a sender filter template. One pair serves the drop-down list and a collapsed pair serves
 * the closed combo box, and the entry named All gets its own template in each.
 */
using System.Windows;
using System.Windows.Controls;


namespace Calrorio
{
    class SenderFilterComboTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item != null)
            {
                Contact c = item as Contact;
                FrameworkElement element = container as FrameworkElement;
                // The selected item in a closed ComboBox is presented inside the ComboBox's own
                // template, so its TemplatedParent is the ComboBox. Drop-down rows are presented
                // by a ComboBoxItem instead and get the full templates.
                if (element.TemplatedParent is ComboBox == false)
                {
                    if (c.Name == "All")
                    {
                        return element.FindResource("AllSendersFilterTemplate") as DataTemplate;
                    }
                    else
                    {
                        return element.FindResource("SenderFilterTemplate") as DataTemplate;
                    }
                }
                else
                {
                    if (c.Name == "All")
                    {
                        return element.FindResource("CollapsedAllSendersFilterTemplate") as DataTemplate;
                    }
                    else
                    {
                        return element.FindResource("CollapsedSenderFilterTemplate") as DataTemplate;
                    }
                }
            }

            return null;
        }
    }
}
