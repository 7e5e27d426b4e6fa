// Stand-in for the WPF half of Caliburn.Micro (only Caliburn.Micro.Core is served): the attached Message.Attach
// text ("[Event MouseLeftButtonUp] = [Action Name]", or "Name" for the element's default event), the Parser
// that turns it into triggers, and ActionMessage, which calls the method on the element's DataContext.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Xaml.Behaviors;
using EventTrigger = Microsoft.Xaml.Behaviors.EventTrigger;
using TriggerBase = Microsoft.Xaml.Behaviors.TriggerBase;

namespace Caliburn.Micro
{
    public static class Message
    {
        public static readonly DependencyProperty AttachProperty =
            DependencyProperty.RegisterAttached("Attach", typeof(string), typeof(Message), new PropertyMetadata(null, OnAttachChanged));

        public static string GetAttach(DependencyObject d) => (string)d.GetValue(AttachProperty);

        public static void SetAttach(DependencyObject d, string value) => d.SetValue(AttachProperty, value);

        private static void OnAttachChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var triggers = Interaction.GetTriggers(d);
            foreach (var trigger in Parser.Parse(d, (string)e.NewValue))
                triggers.Add(trigger);
        }
    }

    public static class Parser
    {
        /// <summary>
        /// Makes the trigger for "[Event Name]", or for the element's default event when the text is null:
        /// Click for buttons and menu items, Loaded for any other element.
        /// </summary>
        public static Func<DependencyObject, string, TriggerBase> CreateTrigger = (target, triggerText) =>
        {
            if (triggerText == null)
                return new EventTrigger(target is ButtonBase || target is MenuItem ? "Click" : "Loaded");

            var words = triggerText.Replace("[", string.Empty).Replace("]", string.Empty)
                .Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length != 2 || words[0] != "Event")
                throw new FormatException($"Cannot read the trigger \"{triggerText}\".");
            return new EventTrigger(words[1]);
        };

        public static IEnumerable<TriggerBase> Parse(DependencyObject target, string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                yield break;

            foreach (var messageText in text.Split(';').Select(t => t.Trim()).Where(t => t.Length > 0))
            {
                var parts = messageText.Split('=');
                var triggerText = parts.Length > 1 ? parts[0].Trim() : null;
                var actionText = (parts.Length > 1 ? parts[1] : parts[0]).Replace("[", string.Empty).Replace("]", string.Empty).Trim();
                if (actionText.StartsWith("Action ", StringComparison.Ordinal))
                    actionText = actionText.Substring("Action ".Length).Trim();
                // "Name($source, $eventArgs)": the parameters are matched by ActionMessage, so only the name is kept.
                if (actionText.IndexOf('(') is var open and >= 0)
                    actionText = actionText.Substring(0, open).Trim();

                var trigger = CreateTrigger(target, triggerText);
                trigger.Actions.Add(new ActionMessage { MethodName = actionText });
                yield return trigger;
            }
        }
    }

    /// <summary>
    /// Calls the named public method of the element's DataContext. Its parameters get, by name or else by type,
    /// the event's arguments, the element (sender, source) or the DataContext. A returned Task runs as a coroutine,
    /// so that its failure reaches Coroutine.Completed.
    /// </summary>
    public class ActionMessage : TriggerAction<FrameworkElement>
    {
        public string MethodName { get; set; }

        protected override void Invoke(object eventArgs)
        {
            var target = AssociatedObject.DataContext;
            var method = target?.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.Name == MethodName)
                .OrderByDescending(m => m.GetParameters().Length)
                .FirstOrDefault();
            if (method == null)
                throw new InvalidOperationException($"No target method {MethodName} found on {target?.GetType().Name ?? "a null DataContext"}.");

            var arguments = method.GetParameters().Select(p => GetArgument(p, target, eventArgs)).ToArray();
            var returned = method.Invoke(target, arguments);
            if (returned is Task task)
            {
                var context = new CoroutineExecutionContext { Source = AssociatedObject, View = AssociatedObject, Target = target };
                Coroutine.BeginExecute(new[] { task.AsResult() }.AsEnumerable().GetEnumerator(), context);
            }
        }

        private object GetArgument(ParameterInfo parameter, object target, object eventArgs)
        {
            var name = parameter.Name?.ToLowerInvariant();
            if (name is "eventargs" or "e" || eventArgs != null && parameter.ParameterType != typeof(object) && parameter.ParameterType.IsInstanceOfType(eventArgs))
                return eventArgs;
            if (name is "sender" or "source" or "view" || parameter.ParameterType.IsInstanceOfType(AssociatedObject))
                return AssociatedObject;
            if (name == "datacontext" || parameter.ParameterType.IsInstanceOfType(target))
                return target;
            return parameter.HasDefaultValue ? parameter.DefaultValue
                : parameter.ParameterType.IsValueType ? Activator.CreateInstance(parameter.ParameterType) : null;
        }
    }
}
