/*
 * Gives the attached control keyboard focus once it has loaded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace EvriLix.Styles.Behaviors
{
    public class SelfFocusingBehavior : Behavior<Control>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Loaded += AssociatedObjectOnLoaded;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.Loaded -= AssociatedObjectOnLoaded;
        }

        private void AssociatedObjectOnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Focus sets logical focus and Keyboard.Focus asks for keyboard focus directly.
            AssociatedObject.Focus();
            Keyboard.Focus(AssociatedObject);
        }
    }
}
