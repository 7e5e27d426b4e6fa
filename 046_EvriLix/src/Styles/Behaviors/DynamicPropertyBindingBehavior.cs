/*
 * Behavior that binds an attached TextBlock's Text to a property path set in markup, with the path
 * read from the data context.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Xaml.Behaviors;

namespace EvriLix.Styles.Behaviors
{
    public class DynamicPropertyBindingBehavior : Behavior<FrameworkElement>
    {
        public static DependencyProperty PropertyPathProperty = DependencyProperty.Register("PropertyPath", typeof(string), typeof(DynamicPropertyBindingBehavior), null);
        public string PropertyPath
        {
            get
            {
                return (string)GetValue(PropertyPathProperty);
            }
            set
            {
                SetValue(PropertyPathProperty, value);
            }
        }

        protected override void OnAttached()
        {
            // Only TextBlocks are handled; on any other element the behavior does nothing.
            if (AssociatedObject is TextBlock)
            {
                (AssociatedObject as TextBlock).Loaded += Tb_Loaded;
            }
        }

        private void Tb_Loaded(object sender, RoutedEventArgs e)
        {
            AddBinding(sender as TextBlock, TextBlock.TextProperty);
        }

        /// <summary>
        /// The binding has no source, so the path resolves against the target's DataContext;
        /// PropertyPath "Name" binds Text to DataContext.Name. A null path adds no binding. Each
        /// Loaded event sets the binding again and replaces the one before.
        /// </summary>
        private void AddBinding(DependencyObject targetObj, DependencyProperty targetProp)
        {
            if (PropertyPath is null) return;
            var binding = new Binding {
                Path = new PropertyPath(PropertyPath)
            };
            BindingOperations.SetBinding(targetObj, targetProp, binding);
        }
    }
}
