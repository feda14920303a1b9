using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Lantavex.UI.Generic
{
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// All descendants of the given type, depth first.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject parent) where T : DependencyObject
        {
            // A null root yields nothing instead of throwing.
            if (parent == null)
                yield break;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T t)
                    yield return t;
                // Every child is searched, whether it matched or not, so matches nested under
                // another match are found too.
                foreach (var descendant in child.FindVisualChildren<T>())
                    yield return descendant;
            }
        }

        /// <summary>
        /// Runs the action on every descendant of type T, in the order FindVisualChildren yields
        /// them.
        /// </summary>
        public static void ForEachVisualChildren<T>(this DependencyObject parent, Action<T> action) where T : DependencyObject
        {
            foreach (var child in parent.FindVisualChildren<T>())
                action(child);
        }
    }
}
