/*
 * Carries one error text string, fixed once by the constructor.
 */
namespace EvriLix.Data.Client.Messages
{
    public class UserAuthenticationErrorMessage
    {
        public string ErrorMessage { get; }

        public UserAuthenticationErrorMessage(string errorMessage)
        {
            this.ErrorMessage = errorMessage;
        }
    }
}
