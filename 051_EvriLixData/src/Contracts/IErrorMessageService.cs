namespace EvriLix.Data.Contracts
{
    /// <summary>
    /// Shows the user an error, a warning or a notice.
    /// </summary>
    public interface IErrorMessageService
    {
        void ShowErrorMessage(string text);
        void ShowInfoMessage(string text, string title);
        void ShowWarningMessage(string text, string title);
    }
}
