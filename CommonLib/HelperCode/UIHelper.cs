/*
 * Searches WPF element trees. TryFindParent climbs through GetParentObject, which prefers the
 * content or visual parent and falls back to the logical parent. FindChild and FindVisualChildren
 * walk the visual tree depth first, FindChildren filters FindVisualChildren, and FindLogicalChild
 * walks the logical tree by exact name. Each search returns the first match in pre-order, so an
 * element is tested before its descendants.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace CommonLib.HelperCode
{
    /// <summary>
    /// Walks the visual and logical trees of WPF elements.
    /// </summary>
    public static class UIHelper
    {
        /// <summary>
        /// Finds the nearest parent of the given type, or null.
        /// </summary>
        public static T TryFindParent<T>(this DependencyObject child) where T : DependencyObject
        {
            // The search starts at the parent, so the child itself is never returned even when it
            // is a T.
            DependencyObject parent = GetParentObject(child);
            while (parent != null)
            {
                T found = parent as T;
                if (found != null)
                {
                    return found;
                }
                // The climb ends when GetParentObject finds no parent, giving null.
                parent = GetParentObject(parent);
            }
            return null;
        }

        /// <summary>
        /// Gives one step up from any element kind. Content elements use their content parent or,
        /// failing that, their logical parent. Visuals and 3D visuals use their visual parent.
        /// Everything else falls back to FrameworkElement.Parent.
        /// </summary>
        private static DependencyObject GetParentObject(DependencyObject child)
        {
            if (child == null)
            {
                return null;
            }

            ContentElement contentElement = child as ContentElement;
            if (contentElement != null)
            {
                DependencyObject parent = ContentOperations.GetParent(contentElement);
                if (parent != null)
                {
                    return parent;
                }
                FrameworkContentElement frameworkContentElement = contentElement as FrameworkContentElement;
                // A content element that is not a FrameworkContentElement and has no content
                // parent has no parent here.
                return frameworkContentElement != null ? frameworkContentElement.Parent : null;
            }

            // An element detached from the visual tree, such as one inside a popup, still reaches
            // its logical parent below.
            if (child is Visual || child is System.Windows.Media.Media3D.Visual3D)
            {
                DependencyObject visualParent = VisualTreeHelper.GetParent(child);
                if (visualParent != null)
                {
                    return visualParent;
                }
            }

            FrameworkElement frameworkElement = child as FrameworkElement;
            return frameworkElement != null ? frameworkElement.Parent : null;
        }

        /// <summary>
        /// Finds the first visual child of the given type with the given name (any name when the name is empty), or null.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }

            // Children are visited in index order, each subtree fully before the next sibling.
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T typedChild = child as T;
                if (typedChild != null)
                {
                    FrameworkElement frameworkElement = child as FrameworkElement;
                    // A null or empty name matches any T. Otherwise only a FrameworkElement whose
                    // Name equals childName matches.
                    if (string.IsNullOrEmpty(childName) || (frameworkElement != null && frameworkElement.Name == childName))
                    {
                        return typedChild;
                    }
                }

                // The search also continues inside a T whose name didn't match.
                T foundChild = FindChild<T>(child, childName);
                if (foundChild != null)
                {
                    return foundChild;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds every visual child of the given type that matches the condition.
        /// </summary>
        public static IEnumerable<T> FindChildren<T>(DependencyObject parent, Func<T, bool> condition) where T : DependencyObject
        {
            // The filter is applied lazily, so the condition runs only as the caller enumerates.
            foreach (T child in parent.FindVisualChildren<T>())
            {
                if (condition(child))
                {
                    yield return child;
                }
            }
        }

        /// <summary>
        /// Finds every visual child of the given type.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject parent) where T : DependencyObject
        {
            // Because this is an iterator, the null check and the walk run only when enumeration
            // starts.
            if (parent == null)
            {
                yield break;
            }

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T typedChild = child as T;
                // A match is yielded before its own descendants, so a T nested in a T is returned
                // too.
                if (typedChild != null)
                {
                    yield return typedChild;
                }

                // Each level of depth adds one nested iterator.
                foreach (T grandChild in FindVisualChildren<T>(child))
                {
                    yield return grandChild;
                }
            }
        }

        /// <summary>
        /// Finds the first logical child of the given type with the given name, or null.
        /// </summary>
        public static T FindLogicalChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }

            // Logical children can be plain objects such as strings; only dependency objects are
            // tested or descended into.
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                DependencyObject dependencyChild = child as DependencyObject;
                if (dependencyChild == null)
                {
                    continue;
                }

                T typedChild = dependencyChild as T;
                FrameworkElement frameworkElement = dependencyChild as FrameworkElement;
                // Unlike FindChild, an empty name is not a wildcard here: a match needs a T that
                // is a FrameworkElement with a Name exactly equal to childName.
                if (typedChild != null && frameworkElement != null && frameworkElement.Name == childName)
                {
                    return typedChild;
                }

                // The search continues into every dependency child, including a T with the wrong
                // name.
                T foundChild = FindLogicalChild<T>(dependencyChild, childName);
                if (foundChild != null)
                {
                    return foundChild;
                }
            }
            return null;
        }
    }
}
