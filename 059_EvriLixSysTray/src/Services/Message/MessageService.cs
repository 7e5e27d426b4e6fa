/*
 * Raises a ShowMessage event carrying message text, title and a MessageEnum kind; error messages
 * always get the fixed title "Error", and when nothing subscribes the calls do nothing.
 */
using System;
using EvriLix.Data.Contracts;
using EvriLix.SysTray.Enums;
using EvriLix.SystemBase.Utils;

namespace EvriLix.SysTray.Services.Message
{
    [AppScope(Scope.Singleton)]
    public class MessageService : IErrorMessageService
    {
        public event EventHandler<(string MessageStr, string TitleStr, MessageEnum MessageEnum)> ShowMessage = null!;

        public void ShowErrorMessage(string text)
        {
            ShowMessage?.Invoke(this, (text, "Error", MessageEnum.Error));
        }

        public void ShowInfoMessage(string text, string title)
        {
            ShowMessage?.Invoke(this, (text, title, MessageEnum.Info));
        }

        public void ShowWarningMessage(string text, string title)
        {
            ShowMessage?.Invoke(this, (text, title, MessageEnum.Warning));
        }
    }
}
