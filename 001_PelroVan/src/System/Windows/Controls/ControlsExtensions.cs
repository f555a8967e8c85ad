/*
 * Maps a point, relative to an ItemsControl, to the data item whose container lies under it. It
 * hit-tests, then walks up the visual tree from the hit element until the control's
 * ItemContainerGenerator recognises a container.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public static class ControlsExtensions
    {
        /// <summary>
        /// Gets the data item at the specified point.
        /// </summary>
        /// <param name="point">The input point.</param>
        /// <returns>Data item; or null if no data item exists at the specified point.</returns>
        public static object GetItemAtPoint(this ItemsControl instance, Point point)
        {
            // Retrieve the object that is hit by the specified point.
            DependencyObject dependencyObject = instance.InputHitTest(point) as DependencyObject;

            // A miss, or a hit on an element that is not a UIElement, yields null.
            if (dependencyObject is UIElement)
            {
                object item = DependencyProperty.UnsetValue;

                while (item == DependencyProperty.UnsetValue)
                {
                    // ItemFromContainer returns UnsetValue for elements that are not item
                    // containers, which keeps the walk going one parent at a time.
                    item = instance.ItemContainerGenerator.ItemFromContainer(dependencyObject);

                    if (item == DependencyProperty.UnsetValue)
                    {
                        dependencyObject = (VisualTreeHelper.GetParent(dependencyObject) as UIElement);
                    }

                    // Reaching the ItemsControl itself means the point is over the control's own
                    // parts, such as padding or a scrollbar, not over an item.
                    if (dependencyObject == instance)
                    {
                        return null;
                    }
                }

                if (item != DependencyProperty.UnsetValue)
                {
                    return item;
                }
            }

            return null;
        }
    }
}
