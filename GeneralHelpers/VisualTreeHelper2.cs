using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace GeneralHelpers
{
    public static class VisualTreeHelper2
    {
        /// <summary>
        /// The nearest visual ancestor of type T, starting at the element's parent; null at the
        /// root.
        /// </summary>
        public static T GetVisualParent<T>(DependencyObject element) where T : DependencyObject
        {
            DependencyObject current = element == null ? null : VisualTreeHelper.GetParent(element);
            while (current != null && !(current is T))
            {
                current = VisualTreeHelper.GetParent(current);
            }
            return current as T;
        }

        /// <summary>
        /// Every visual descendant of type T.
        /// </summary>
        public static List<T> GetVisualChildren<T>(DependencyObject element) where T : DependencyObject
        {
            List<T> result = new List<T>();
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, i);
                if (child is T)
                {
                    result.Add((T)child);
                }
                result.AddRange(GetVisualChildren<T>(child));
            }
            return result;
        }
    }
}
