using System.Threading.Tasks;
using System.Windows;
using EvriLix.Data.Contracts;

namespace EvriLix.Data.Client.Contracts.Windows
{
    /// <summary>
    /// Extends the error message service with confirmations, toasts and message boxes.
    /// </summary>
    public interface IMessageDialogService : IErrorMessageService
    {
        /// <summary>
        /// Method to dynamically construct a 'Confirm Message' view.
        /// </summary>
        /// <param name="text">The text of the message to be displayed.</param>
        /// <param name="title">The title of the message.</param>
        /// <param name="defaultButton">The default message box response.</param>
        /// <returns>A Task&lt;bool&gt; which represents if the user 'Accepted' or 'Dismissed' the message.</returns>
        Task<bool> ConfirmMessage(string text, string title = "", MessageBoxResult defaultButton = MessageBoxResult.None);
        /// <summary>
        /// Shows a toast anchored to the given element; timeToDisplay defaults to 5, and the
        /// returned toast lets the caller close it early.
        /// </summary>
        Task<IToast> ShowToast(UIElement element, string text, int timeToDisplay = 5);

        /// <summary>
        /// Method to display a message box.
        /// </summary>
        /// <param name="text">The text of the message to be displayed.</param>
        /// <param name="title">The title of the message.</param>
        /// <param name="buttons">The buttons to be displayed on the dialog.</param>
        /// <param name="image">The image to be displayed on the dialog.</param>
        /// <param name="result">The default message box response.</param>
        /// <returns>A Task&lt;MessageBoxResult&gt; from the buttons that were clicked on the dialog.</returns>
        Task<MessageBoxResult> ShowMessage(string text, string title, MessageBoxButton buttons, MessageBoxImage image, MessageBoxResult result = MessageBoxResult.None);
    }
}
