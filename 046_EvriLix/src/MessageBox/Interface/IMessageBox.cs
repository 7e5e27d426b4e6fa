/*
 * Dialog and toast contract: synchronous error, info and warning messages that return nothing, an
 * awaitable yes-or-no confirmation, a general MessageBox-style prompt returning the chosen
 * MessageBoxResult, and a toast attached to a UI element for a given display time.
 */
using System.Threading.Tasks;
using System.Windows;
using EvriLix.Data.Client.Contracts.Windows;

namespace EvriLix.MessageBox.Interface;

public interface IMessageBox
{
  void ShowErrorMessage(string text, string title);

  void ShowInfoMessage(string text, string title);

  void ShowWarningMessage(string text, string title);

  public Task<bool> ConfirmMessage(string text, string title = "", MessageBoxResult defaultButton = MessageBoxResult.None);

  Task<MessageBoxResult> Show(string text, string title, MessageBoxButton buttons, MessageBoxImage image, MessageBoxResult defaultResult = MessageBoxResult.None);

  Task<IToast> ShowToast(UIElement element, string text, int timeToDisplay);
}
