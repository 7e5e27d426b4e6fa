using System.Dynamic;
using System.Windows;
using System.Windows.Forms;
using Caliburn.Micro;
using EvriLix.Data.Client.Contracts;
using EvriLix.SystemBase.Utils;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace DialogServices.Services
{
    [AppScope(Scope.Singleton, true, AppUsing.Service)]
    public class DialogService : IDialogService, EvriLix.UICommon.Interfaces.IDialogService
    {
        private readonly IWindowManager _windowManager;

        public DialogService(IWindowManager windowManager)
        {
            _windowManager = windowManager;
        }

        public bool? ShowDialog(Screen dialog)
        {
            var dispatcher = Application.Current.Dispatcher;
            // Windows must be created on the dispatcher thread, so calls from other threads are
            // marshalled there and block until the dialog closes.
            if (!dispatcher.CheckAccess())
                return dispatcher.Invoke(() => ShowDialog(dialog));

            dynamic settings =  GetSettingsObject();

            return _windowManager.ShowDialog(dialog, null, settings);
        }

        public DialogResult ShowDialog(IModalDialog dialogViewModel, DialogResult defaultResult = DialogResult.None)
        {
            var dispatcher = Application.Current.Dispatcher;
            if (!dispatcher.CheckAccess())
                return dispatcher.Invoke(() => ShowDialog(dialogViewModel, defaultResult));

            return dialogViewModel.ShowDialog(_windowManager, Application.Current.MainWindow, WindowStartupLocation.CenterOwner, defaultResult);
        }

        /// <summary>
        /// The main window owns the dialog and the dialog opens centred over it, so it stays in
        /// front of the main window.
        /// </summary>
        private static dynamic GetSettingsObject()
        {
            dynamic settings = new ExpandoObject();
            settings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            settings.Owner = Application.Current.MainWindow;
            return settings;
        }
    }
}
