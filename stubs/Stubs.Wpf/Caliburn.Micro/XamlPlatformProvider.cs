// Stand-in for the WPF half of Caliburn.Micro (only Caliburn.Micro.Core is served): the platform provider that
// runs Caliburn.Micro.Core's UI-thread work on the WPF dispatcher and closes a screen's window or popup.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

[assembly: XmlnsDefinition("http://www.caliburnproject.org", "Caliburn.Micro")]

namespace Caliburn.Micro
{
    public class XamlPlatformProvider : IPlatformProvider
    {
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

        public bool InDesignMode => DesignerProperties.GetIsInDesignMode(new DependencyObject());

        public bool PropertyChangeNotificationsOnUIThread => true;

        public void BeginOnUIThread(System.Action action) => _dispatcher.BeginInvoke(action);

        public Task OnUIThreadAsync(Func<Task> action) =>
            _dispatcher.CheckAccess() ? action() : _dispatcher.InvokeAsync(action).Task.Unwrap();

        public void OnUIThread(System.Action action)
        {
            if (_dispatcher.CheckAccess())
                action();
            else
                _dispatcher.Invoke(action);
        }

        public object GetFirstNonGeneratedView(object view) => view;

        public void ExecuteOnFirstLoad(object view, Action<object> handler)
        {
            if (view is not FrameworkElement element || element.IsLoaded)
            {
                handler(view);
                return;
            }

            RoutedEventHandler loaded = null;
            loaded = (sender, _) =>
            {
                element.Loaded -= loaded;
                handler(sender);
            };
            element.Loaded += loaded;
        }

        public void ExecuteOnLayoutUpdated(object view, Action<object> handler)
        {
            if (view is not FrameworkElement element)
                return;

            EventHandler updated = null;
            updated = (_, _) =>
            {
                element.LayoutUpdated -= updated;
                handler(element);
            };
            element.LayoutUpdated += updated;
        }

        /// <summary>
        /// A screen inside a conductor is closed by its conductor; otherwise the popup or window that shows one of
        /// its views is closed, a dialog window with the given result.
        /// </summary>
        public Func<CancellationToken, Task> GetViewCloseAction(object viewModel, ICollection<object> views, bool? dialogResult)
        {
            if (viewModel is IChild { Parent: IConductor conductor })
                return cancellationToken => conductor.DeactivateItemAsync(viewModel, true, cancellationToken);

            return _ =>
            {
                foreach (var view in views.OfType<DependencyObject>())
                {
                    if (FindHost<Popup>(view) is { } popup)
                    {
                        popup.IsOpen = false;
                        return Task.CompletedTask;
                    }

                    if ((view as Window ?? Window.GetWindow(view)) is { } window)
                    {
                        if (dialogResult != null && WindowManager.IsShownAsDialog(window))
                            window.DialogResult = dialogResult;
                        else
                            window.Close();
                        return Task.CompletedTask;
                    }
                }
                return Task.CompletedTask;
            };
        }

        private static T FindHost<T>(DependencyObject view) where T : DependencyObject
        {
            for (var current = view; current != null; current = LogicalTreeHelper.GetParent(current))
            {
                if (current is T host)
                    return host;
            }
            return null;
        }
    }
}
