/*
 * Searches the WPF visual tree around an element. It looks upward for the nearest ancestor of a
 * type, and downward, depth first, for descendants of a type or for a named descendant. Downward
 * searches recurse through VisualTreeHelper one child at a time. Upward searches either walk
 * VisualTreeHelper.GetParent or use DevExpress's LayoutTreeHelper. No state is kept between calls,
 * and a single-result lookup that finds nothing returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using DevExpress.Mvvm.UI;

namespace EvriLix.Application.Utils
{
    public static class VisualTreeElementsHelper
    {
        /// <summary>
        /// The starting element is tested before its parents, so it is returned itself if it is
        /// already a T.
        /// </summary>
        public static T FindVisualAncestor<T>(DependencyObject current)
            where T : DependencyObject
        {
            // walk up the element tree to the nearest visual ancestor of type T
            do
            {
                if (current is T ancestor)
                {
                    return ancestor;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            while (current != null);

            return null;
        }

        /// <summary>
        /// Lazily yields matches in pre-order: each child comes before its own descendants, and
        /// siblings go left to right. A null root yields an empty sequence.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (var i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    var child = VisualTreeHelper.GetChild(depObj, i);
                    if (child is T tChild)
                    {
                        yield return tChild;
                    }

                    foreach (var childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first search for a descendant of type T whose Name equals childName; a null or
        /// empty name takes the first T found. Only children that are not T are searched into, so a
        /// T whose name does not match is skipped together with its whole subtree.
        /// </summary>
        public static T FindChildByName<T>(DependencyObject parent, string childName)
            where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }

            T childBranch = null;
            var childrenCount = VisualTreeHelper.GetChildrenCount(parent);

            for (var i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                // For a child that is not T, recurse and stop at the first hit; otherwise move on
                // to the next sibling.
                if (child is not T)
                {
                    childBranch = FindChildByName<T>(child, childName);
                    if (childBranch == null)
                    {
                        continue;
                    }

                    break;
                }



                if (!string.IsNullOrEmpty(childName))
                {
                    var frameworkElement = child as FrameworkElement;

                    if (frameworkElement == null || frameworkElement.Name != childName)
                    {
                        continue;
                    }

                    childBranch = (T)child;
                    break;
                }
                childBranch = (T)child;
                break;
            }

            return childBranch;
        }

        /// <summary>
        /// Unlike FindChildByName, a child matches when either its Name or its Tag equals the name.
        /// Every FrameworkElement child that does not match is searched into. Children that are not
        /// FrameworkElements are skipped along with their subtrees, and the element itself is never
        /// tested.
        /// </summary>
        public static T FindElementByName<T>(this FrameworkElement element, string sChildName)
        where T : FrameworkElement
        {
            T childElement = null;
            var nChildCount = VisualTreeHelper.GetChildrenCount(element);
            for (var i = 0; i < nChildCount; i++)
            {
                if (VisualTreeHelper.GetChild(element, i) is not FrameworkElement child)
                {
                    continue;
                }

                if (child is T && (child.Name.Equals(sChildName) || child.Tag?.Equals(sChildName) == true))
                {
                    childElement = (T)child;
                    break;
                }

                childElement = FindElementByName<T>(child, sChildName);

                if (childElement != null)
                {
                    break;
                }
            }

            return childElement;
        }

        /// <summary>
        /// Returns the first parent of type T in the sequence from
        /// LayoutTreeHelper.GetVisualParents, or null when there is none.
        /// </summary>
        public static T FindAncestor<T>(this DependencyObject current)
            where T : DependencyObject
        {
            return LayoutTreeHelper.GetVisualParents(current).OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Compares tag with the Tag text of the nearest T ancestor of the event's original source.
        /// A missing ancestor or a missing Tag gives null, which equals only a null tag.
        /// </summary>
        public static bool AncestorExistsByTag<T>(string tag, RoutedEventArgs e)
            where T : FrameworkElement
        {
            var ancestor = FindAncestor<T>((DependencyObject)e.OriginalSource);

            return ancestor?.Tag?.ToString() == tag;
        }
    }
}
