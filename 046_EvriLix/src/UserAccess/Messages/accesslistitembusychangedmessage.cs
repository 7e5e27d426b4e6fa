/*
 * Carries an email and a busy flag, which the share dialog uses to toggle that added user's
 * spinner.
 */
namespace EvriLix.UserAccess.Messages
{
    public class AccessListItemBusyChangedMessage
    {
        public string Email { get; }
        public bool IsBusy { get; }

        public AccessListItemBusyChangedMessage(string email, bool isBusy)
        {
            Email = email;
            IsBusy = isBusy;
        }
    }
}
