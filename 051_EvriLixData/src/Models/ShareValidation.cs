using EvriLix.Data.Enums;

namespace EvriLix.Data.Models
{
    /// <summary>
    /// The outcome of checking one recipient e-mail before sharing: what kind of recipient it is,
    /// how serious a problem is, and the message shown for it.
    /// </summary>
    public class ShareValidation
    {
        public ShareValidation(ShareValidationType type, ErrorType errorType = ErrorType.None, string title = null, string body = null)
        {
            Type = type;
            ErrorType = errorType;
            ErrorMessage = title;
            Description = body;
        }

        public ShareValidationType Type { get; set; }

        public ErrorType ErrorType { get; set; }

        public string ErrorMessage { get; set; }

        public string Description { get; set; }
    }
}
