/*
 * Forwards error, info, warning, confirmation, custom message and toast requests to the
 * IMessageBox taken from the IoC container.
 */
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Contracts;
using EvriLix.Data.Languages;
using EvriLix.MessageBox.Interface;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Services
{
    [AppScope(Scope.SingleInstance, true)]
    public class MessageDialogService : IMessageDialogService, IErrorMessageService
    {
        /// <summary>
        /// The message box is resolved on every call and never stored.
        /// </summary>
        private IMessageBox GetMessageBox() => IoC.Get<IMessageBox>();

        /// <summary>
        /// Error messages always use the application title.
        /// </summary>
        public void ShowErrorMessage(string text)
            => GetMessageBox().ShowErrorMessage(text, Strings.EvriLixTitle);

        public void ShowInfoMessage(string text, string title)
            => GetMessageBox().ShowInfoMessage(text, title);

        public void ShowWarningMessage(string text, string title)
            => GetMessageBox().ShowWarningMessage(text, title);

        public Task<bool> ConfirmMessage(string text, string title = "",
            MessageBoxResult defaultButton = MessageBoxResult.None)
            => GetMessageBox().ConfirmMessage(text, title, defaultButton);

        public Task<MessageBoxResult> ShowMessage(string text, string title, MessageBoxButton buttons, MessageBoxImage image,
            MessageBoxResult result = MessageBoxResult.None)
            => GetMessageBox().Show(text, title, buttons, image, result);

        public Task<IToast> ShowToast(UIElement element, string text, int timeToDisplay)
            => GetMessageBox().ShowToast(element, text, timeToDisplay);
    }
}
