// Stand-in for the WPF half of Caliburn.Micro (only Caliburn.Micro.Core is served): binds a view to its view
// model, and applies the naming conventions: an element named like a method runs it (enabled by Can<Name>),
// an element named like a property shows it through its default property.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Microsoft.Xaml.Behaviors;

namespace Caliburn.Micro
{
    public static class ViewModelBinder
    {
        public static void Bind(object viewModel, DependencyObject view, object context)
        {
            if (view is FrameworkElement element)
            {
                element.DataContext = viewModel;
                foreach (var named in GetNamedElements(element))
                    ApplyConventions(viewModel, named);
            }

            if (viewModel is IViewAware viewAware)
                viewAware.AttachView(view, context);
        }

        private static void ApplyConventions(object viewModel, FrameworkElement element)
        {
            var type = viewModel.GetType();
            var name = element.Name;

            var method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == name && !m.IsSpecialName);
            if (method != null)
            {
                var trigger = Parser.CreateTrigger(element, null);
                trigger.Actions.Add(new ActionMessage { MethodName = name });
                Interaction.GetTriggers(element).Add(trigger);
                if (type.GetProperty("Can" + name) != null)
                    BindIfFree(element, UIElement.IsEnabledProperty, "Can" + name, BindingMode.OneWay);
                return;
            }

            var property = type.GetProperty(name);
            if (property == null)
                return;

            switch (element)
            {
                case ToggleButton:
                    BindIfFree(element, ToggleButton.IsCheckedProperty, name, property.CanWrite ? BindingMode.TwoWay : BindingMode.OneWay);
                    return;
                case ButtonBase:
                    return;
                case ContentControl:
                    BindIfFree(element, View.ModelProperty, name, BindingMode.OneWay);
                    return;
                case Selector selector:
                    BindIfFree(selector, ItemsControl.ItemsSourceProperty, name, BindingMode.OneWay);
                    var singular = name.EndsWith("s") ? name.Substring(0, name.Length - 1) : name;
                    foreach (var candidate in new[] { "Selected" + singular, "Active" + singular, "Current" + singular })
                    {
                        if (type.GetProperty(candidate) != null)
                        {
                            BindIfFree(selector, Selector.SelectedItemProperty, candidate, BindingMode.TwoWay);
                            break;
                        }
                    }
                    return;
                case ItemsControl:
                    BindIfFree(element, ItemsControl.ItemsSourceProperty, name, BindingMode.OneWay);
                    return;
                case TextBlock:
                    BindIfFree(element, TextBlock.TextProperty, name, BindingMode.OneWay);
                    return;
                case TextBox:
                    BindIfFree(element, TextBox.TextProperty, name, property.CanWrite ? BindingMode.TwoWay : BindingMode.OneWay);
                    return;
                case RangeBase:
                    BindIfFree(element, RangeBase.ValueProperty, name, property.CanWrite ? BindingMode.TwoWay : BindingMode.OneWay);
                    return;
                case Image:
                    BindIfFree(element, Image.SourceProperty, name, BindingMode.OneWay);
                    return;
                default:
                    BindIfFree(element, FrameworkElement.DataContextProperty, name, BindingMode.OneWay);
                    return;
            }
        }

        private static void BindIfFree(FrameworkElement element, DependencyProperty property, string path, BindingMode mode)
        {
            if (BindingOperations.GetBindingBase(element, property) != null)
                return;
            element.SetBinding(property, new Binding(path)
            {
                Mode = mode,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
            });
        }

        /// <summary>The named elements of the view itself: the walk does not enter nested user controls.</summary>
        private static IEnumerable<FrameworkElement> GetNamedElements(FrameworkElement root)
        {
            var pending = new Queue<object>();
            pending.Enqueue(root);
            while (pending.Count > 0)
            {
                var current = pending.Dequeue();
                if (current is not DependencyObject node)
                    continue;

                if (current is FrameworkElement element && element != root && !string.IsNullOrEmpty(element.Name))
                    yield return element;

                if (current is UserControl && current != root)
                    continue;

                foreach (var child in LogicalTreeHelper.GetChildren(node))
                    pending.Enqueue(child);
            }
        }
    }
}
