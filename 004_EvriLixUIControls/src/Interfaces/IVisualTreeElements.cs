/*
 * Abstracts searches of the WPF visual tree, plus access to the main window. Searches walk up to
 * an ancestor of a given type, list descendants, or find elements by name or tag. Results are
 * declared nullable, so callers must handle a miss.
 */
using EvriLix.Data.Client.Models;
using System.Collections.Generic;
using System.Windows;

namespace EvriLix.UIControls.Interfaces
{
    public interface IVisualTreeElements
    {
        Window MainWindow { get; }

        T? FindVisualAncestor<T>(DependencyObject current) where T : DependencyObject;

        IEnumerable<T?> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject;

        T? FindChildByName<T>(DependencyObject? parent, string childName) where T : DependencyObject;

        T? FindElementByName<T>(FrameworkElement element, string sChildName) where T : FrameworkElement;

        T? FindAncestor<T>(DependencyObject? current) where T : DependencyObject;

        bool AncestorExistsByTag<T>(string tag, RoutedEventArgs e) where T : FrameworkElement;

        FrameworkElementWrapper? FindElementByNameWrapped<T>(FrameworkElement element, string sChildName) where T : FrameworkElement;
    }
}
