/*
 * Lets Space activate a menu item. Setting ActivateOnSpace to true on a MenuItem hooks its
 * PreviewKeyDown, and setting it to false unhooks it. On Space the key is marked handled, the
 * enclosing context menu closes, and then the item's command runs if it can execute.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvriLix.UI.Core {
    public static class MenuItemBehavior {
        public static readonly DependencyProperty ActivateOnSpaceProperty =
            DependencyProperty.RegisterAttached(
                "ActivateOnSpace",
                typeof(bool),
                typeof(MenuItemBehavior),
                new PropertyMetadata(false, OnActivateOnSpaceChanged));

        public static void SetActivateOnSpace(DependencyObject element, bool value) =>
            element.SetValue(ActivateOnSpaceProperty, value);

        public static bool GetActivateOnSpace(DependencyObject element) =>
            (bool)element.GetValue(ActivateOnSpaceProperty);

        /// <summary>
        /// The callback fires only when the value changes, so the handler is not added twice
        /// through this property. On elements other than MenuItem the property has no effect.
        /// </summary>
        private static void OnActivateOnSpaceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            if (d is not MenuItem menuItem) return;

            if (e.NewValue is bool enabled && enabled) {
                menuItem.PreviewKeyDown += OnPreviewKeyDown;
                return;
            }

            menuItem.PreviewKeyDown -= OnPreviewKeyDown;
        }

        private static void OnPreviewKeyDown(object sender, KeyEventArgs e) {
            if (e.Key != Key.Space || sender is not MenuItem menuItem) return;

            e.Handled = true;

            // Closes the first ContextMenu ancestor in the logical tree. If there is none, the
            // loop ends at null.
            for (DependencyObject? node = menuItem; node is not null; node = LogicalTreeHelper.GetParent(node)) {
                if (node is ContextMenu menu) {
                    menu.IsOpen = false;
                    break;
                }
            }

            // Null or non-executable commands are skipped, and Click handlers are not raised here.
            if (menuItem.Command?.CanExecute(menuItem.CommandParameter) == true)
                menuItem.Command.Execute(menuItem.CommandParameter);
        }
    }
}
