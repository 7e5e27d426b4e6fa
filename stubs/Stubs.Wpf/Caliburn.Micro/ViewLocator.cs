// Stand-in for the WPF half of Caliburn.Micro (only Caliburn.Micro.Core is served): finds the view of a view
// model by name (X.ViewModels.NameViewModel -> X.Views.NameView, and the mappings added with AddTypeMapping).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace Caliburn.Micro
{
    public static class ViewLocator
    {
        private const string NameRegEx = @"(?<basename>[A-Za-z_]\w*?)(ViewModel|Model)$";

        // Tried in order; the first name that is a type in the selected assemblies wins.
        private static readonly List<(Regex Source, string Target)> Rules = new()
        {
            (new Regex(@"^(?<nsbefore>([A-Za-z_]\w*\.)*)ViewModels\.(?<nsafter>([A-Za-z_]\w*\.)*)" + NameRegEx), "${nsbefore}Views.${nsafter}${basename}View"),
            (new Regex(@"^(?<ns>([A-Za-z_]\w*\.)*)" + NameRegEx), "${ns}${basename}View"),
        };

        /// <summary>Adds a rule: a view model name matching the source namespace pattern gets the target namespace.</summary>
        public static void AddTypeMapping(string nsSourceReplaceRegEx, string nsSourceFilterRegEx, string nsTargetRegEx, string viewSuffix = "View")
        {
            var source = "^" + nsSourceReplaceRegEx + NameRegEx;
            if (!string.IsNullOrEmpty(nsSourceFilterRegEx))
                source = "^(?=" + nsSourceFilterRegEx + ")" + nsSourceReplaceRegEx + NameRegEx;
            Rules.Add((new Regex(source), nsTargetRegEx + "${basename}" + viewSuffix));
        }

        public static Type LocateTypeForModelType(Type modelType)
        {
            var name = modelType.FullName ?? modelType.Name;
            var backtick = name.IndexOf('`');
            if (backtick >= 0)
                name = name.Substring(0, backtick);

            foreach (var (source, target) in Rules)
            {
                if (!source.IsMatch(name))
                    continue;
                var viewType = AssemblySource.FindTypeByName(source.Replace(name, target));
                if (viewType != null)
                    return viewType;
            }
            return null;
        }

        /// <summary>
        /// The view that the model already shows, if it is free, else a new one; a TextBlock saying so when
        /// no view type is found.
        /// </summary>
        public static UIElement LocateForModel(object model, DependencyObject displayLocation, object context)
        {
            if (model is IViewAware viewAware && viewAware.GetView(context) is UIElement cached)
            {
                if (cached is not FrameworkElement { Parent: not null } || ReferenceEquals(((FrameworkElement)cached).Parent, displayLocation))
                    return cached;
            }

            var viewType = LocateTypeForModelType(model.GetType());
            if (viewType == null)
                return new TextBlock { Text = $"Cannot find view for {model.GetType()}." };

            var view = (UIElement)Activator.CreateInstance(viewType);
            // A view without code-behind has no constructor that loads its XAML.
            viewType.GetMethod("InitializeComponent", BindingFlags.Public | BindingFlags.Instance, Type.EmptyTypes)?.Invoke(view, null);
            return view;
        }
    }

    /// <summary>Builds the namespace patterns that AddTypeMapping takes.</summary>
    public static class RegExHelper
    {
        private const string NamespaceSegment = @"([A-Za-z_]\w*\.)";

        /// <summary>A namespace such as "ViewModels." as a pattern; "*" stands for any namespaces.</summary>
        public static string NamespaceToRegEx(string srcNamespace) =>
            string.Concat(srcNamespace.Split('*').Select(Regex.Escape).ToArray()
                .Aggregate((left, right) => left + NamespaceSegment + "*" + right));

        /// <summary>A named group that captures any namespaces, each with its trailing dot.</summary>
        public static string GetNamespaceCaptureGroup(string groupName) => $"(?<{groupName}>{NamespaceSegment}*)";
    }

    /// <summary>The attached Model property: a content control shows the located and bound view of its model.</summary>
    public static class View
    {
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.RegisterAttached("Model", typeof(object), typeof(View), new PropertyMetadata(null, OnModelChanged));

        public static object GetModel(DependencyObject d) => d.GetValue(ModelProperty);

        public static void SetModel(DependencyObject d, object value) => d.SetValue(ModelProperty, value);

        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not ContentControl host)
                return;

            var model = e.NewValue;
            if (model == null || model is UIElement || model is string || model.GetType().IsValueType)
            {
                host.Content = model;
                return;
            }

            var view = ViewLocator.LocateForModel(model, host, null);
            ViewModelBinder.Bind(model, view, null);
            host.Content = view;
        }
    }
}
