using System.Collections.Generic;
using System.Windows;
using EvriLix.Application.Utils;
using EvriLix.Data.Client.Models;
using EvriLix.UIControls.Interfaces;

namespace EvriLix.UIControls.Helpers
{
    /// <summary>
    /// The visual tree walks of <see cref="VisualTreeElementsHelper"/> behind the interface that the
    /// view models take.
    /// </summary>
    public class VisualTreeElements : IVisualTreeElements
    {
        public Window MainWindow => System.Windows.Application.Current?.MainWindow;

        public T FindVisualAncestor<T>(DependencyObject current) where T : DependencyObject
            => VisualTreeElementsHelper.FindVisualAncestor<T>(current);

        public IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
            => VisualTreeElementsHelper.FindVisualChildren<T>(depObj);

        public T FindChildByName<T>(DependencyObject parent, string childName) where T : DependencyObject
            => VisualTreeElementsHelper.FindChildByName<T>(parent, childName);

        public T FindElementByName<T>(FrameworkElement element, string sChildName) where T : FrameworkElement
            => VisualTreeElementsHelper.FindElementByName<T>(element, sChildName);

        public T FindAncestor<T>(DependencyObject current) where T : DependencyObject
            => VisualTreeElementsHelper.FindAncestor<T>(current);

        public bool AncestorExistsByTag<T>(string tag, RoutedEventArgs e) where T : FrameworkElement
            => VisualTreeElementsHelper.AncestorExistsByTag<T>(tag, e);

        public FrameworkElementWrapper FindElementByNameWrapped<T>(FrameworkElement element, string sChildName) where T : FrameworkElement
        {
            var found = FindElementByName<T>(element, sChildName);
            return found == null ? null : FrameworkElementWrapper.Wrap(found);
        }
    }
}
