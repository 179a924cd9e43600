/*
 * Scrolls an ItemsControl so that a given item sits in the middle of the visible area. It finds
 * the control's ScrollViewer and then uses item-index offsets or pixel offsets, depending on how
 * that viewer scrolls.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Calrorio
{
    public static class ItemsControlExtensions
    {
        /// <summary>
        /// Scrolls the list so that item sits in the middle of the visible area.
        /// </summary>
        public static void ScrollToCenterOfView(this ItemsControl itemsControl, object item)
        {
            (itemsControl as ListBox)?.ScrollIntoView(item);
            // Without a ScrollViewer in the visual tree there is nothing to scroll, and only the
            // ListBox ScrollIntoView above has any effect.
            ScrollViewer scrollViewer = FindScrollViewer(itemsControl);
            if (scrollViewer == null)
                return;
            if (scrollViewer.CanContentScroll)
            {
                // Item-based scrolling: offsets count items.
                int index = itemsControl.Items.IndexOf(item);
                if (index >= 0)
                    scrollViewer.ScrollToVerticalOffset(index - scrollViewer.ViewportHeight / 2 + 0.5);
                return;
            }
            // The layout is updated first so that the container of an item just brought into view
            // exists and has a position.
            itemsControl.UpdateLayout();
            var container = itemsControl.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
            if (container == null)
                return;
            Point top = container.TransformToAncestor(scrollViewer).Transform(new Point(0, 0));
            // top.Y is the container's top edge relative to the viewer. For a viewport 400 high,
            // an item 40 high and top.Y 500, the offset grows by 500 − 180 = 320, leaving 180
            // above and 180 below the item.
            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + top.Y - (scrollViewer.ViewportHeight - container.ActualHeight) / 2);
        }

        /// <summary>
        /// A depth-first search that returns the element itself if it is a ScrollViewer, and
        /// otherwise the first one found among its descendants. It returns null when there is none.
        /// </summary>
        static ScrollViewer FindScrollViewer(DependencyObject element)
        {
            if (element is ScrollViewer scrollViewer)
                return scrollViewer;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                ScrollViewer found = FindScrollViewer(VisualTreeHelper.GetChild(element, i));
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
