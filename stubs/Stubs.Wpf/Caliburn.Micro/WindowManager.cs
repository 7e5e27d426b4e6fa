// Stand-in for the WPF half of Caliburn.Micro (only Caliburn.Micro.Core is served): shows a view model in a
// window, a modal dialog or a popup, with its located view bound to it and the settings applied by name.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Caliburn.Micro
{
    public interface IWindowManager
    {
        bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null);

        Task<bool?> ShowDialogAsync(object rootModel, object context = null, IDictionary<string, object> settings = null);

        Task ShowWindowAsync(object rootModel, object context = null, IDictionary<string, object> settings = null);

        Task ShowPopupAsync(object rootModel, object context = null, IDictionary<string, object> settings = null);

        void ShowPopup(object rootModel, object context = null, IDictionary<string, object> settings = null);
    }

    public class WindowManager : IWindowManager
    {
        private static readonly DependencyProperty IsDialogProperty =
            DependencyProperty.RegisterAttached("IsDialog", typeof(bool), typeof(WindowManager));

        internal static bool IsShownAsDialog(Window window) => (bool)window.GetValue(IsDialogProperty);

        /// <summary>Blocks until the dialog closes; the activation runs on while it is shown.</summary>
        public bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            var window = CreateWindow(rootModel, true, context, settings);
            _ = (rootModel as IActivate)?.ActivateAsync();
            return window.ShowDialog();
        }

        public async Task<bool?> ShowDialogAsync(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            var window = CreateWindow(rootModel, true, context, settings);
            if (rootModel is IActivate activate)
                await activate.ActivateAsync();
            return window.ShowDialog();
        }

        public async Task ShowWindowAsync(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            var window = CreateWindow(rootModel, false, context, settings);
            if (rootModel is IActivate activate)
                await activate.ActivateAsync();
            window.Show();
        }

        /// <summary>The older synchronous form: the popup opens once its screen is activated.</summary>
        public void ShowPopup(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            _ = ShowPopupAsync(rootModel, context, settings);
        }

        public async Task ShowPopupAsync(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            var popup = new Popup
            {
                AllowsTransparency = true,
                Placement = PlacementMode.MousePoint,
                StaysOpen = false,
            };
            var view = ViewLocator.LocateForModel(rootModel, popup, context);
            popup.Child = view;
            ViewModelBinder.Bind(rootModel, view, context);
            ApplySettings(popup, settings);

            if (rootModel is IActivate activate)
                await activate.ActivateAsync();
            if (rootModel is IDeactivate deactivate)
                popup.Closed += async (_, _) => await deactivate.DeactivateAsync(true);

            popup.IsOpen = true;
        }

        /// <summary>
        /// The view itself when it is a window, else a window around it. A screen that its conductor closes closes
        /// its window too; a screen that guards its close is asked first.
        /// </summary>
        private static Window CreateWindow(object rootModel, bool isDialog, object context, IDictionary<string, object> settings)
        {
            var view = ViewLocator.LocateForModel(rootModel, null, context);
            var window = view as Window ?? new Window
            {
                Content = view,
                SizeToContent = SizeToContent.WidthAndHeight,
            };
            if (view is not Window)
                window.DataContext = rootModel;
            ViewModelBinder.Bind(rootModel, view, context);

            if (window.Title.Length == 0 && rootModel is IHaveDisplayName named)
                window.Title = named.DisplayName ?? string.Empty;

            if (isDialog && window.Owner == null)
            {
                var owner = InferOwner(window);
                if (owner != null)
                {
                    window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    window.Owner = owner;
                }
            }
            ApplySettings(window, settings);
            window.SetValue(IsDialogProperty, isDialog);

            if (rootModel is IDeactivate deactivate)
            {
                var closing = false;
                window.Closed += async (_, _) =>
                {
                    closing = true;
                    await deactivate.DeactivateAsync(true);
                };
                deactivate.Deactivated += (_, e) =>
                {
                    if (e.WasClosed && !closing)
                    {
                        closing = true;
                        window.Close();
                    }
                    return Task.CompletedTask;
                };
            }

            if (rootModel is IGuardClose guard)
            {
                var approved = false;
                window.Closing += async (_, e) =>
                {
                    if (approved)
                        return;
                    e.Cancel = true;
                    if (await guard.CanCloseAsync())
                    {
                        approved = true;
                        window.Close();
                    }
                };
            }
            return window;
        }

        private static Window InferOwner(Window window)
        {
            var application = System.Windows.Application.Current;
            if (application == null)
                return null;
            foreach (Window candidate in application.Windows)
            {
                if (candidate.IsActive && candidate != window)
                    return candidate;
            }
            return application.MainWindow != window && application.MainWindow is { IsVisible: true } main ? main : null;
        }

        /// <summary>Each setting is the public property of that name on the target; a name it lacks is skipped.</summary>
        private static void ApplySettings(object target, IDictionary<string, object> settings)
        {
            if (settings == null)
                return;
            var type = target.GetType();
            foreach (var pair in settings)
            {
                var property = type.GetProperty(pair.Key);
                if (property != null && property.CanWrite)
                    property.SetValue(target, pair.Value);
            }
        }
    }
}
