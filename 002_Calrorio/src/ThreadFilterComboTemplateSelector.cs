/*
 * Chooses a thread filter template the same way as the sender selector, but compares the item's
 * ToString text, so any item whose text is All gets the All templates.
 */
using System.Windows;
using System.Windows.Controls;


namespace Calrorio
{
    class ThreadFilterComboTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A null item gets null, which leaves the default template in place.
            if (item != null)
            {
                string s = item.ToString();
                FrameworkElement element = container as FrameworkElement;
                // Only the closed combo box's selection area has the ComboBox as TemplatedParent;
                // rows in the open list take the first branch and get the full templates.
                if (element.TemplatedParent is ComboBox == false)
                {
                    if (s == "All")
                    {
                        return element.FindResource("AllThreadsFilterTemplate") as DataTemplate;
                    }
                    else
                    {
                        return element.FindResource("ThreadFilterTemplate") as DataTemplate;
                    }
                }
                else
                {
                    if (s == "All")
                    {
                        return element.FindResource("CollapsedAllThreadsFilterTemplate") as DataTemplate;
                    }
                    else
                    {
                        return element.FindResource("CollapsedThreadFilterTemplate") as DataTemplate;
                    }
                }
            }

            return null;
        }
    }
}
