/*
 * Carries a required error text that can be changed, and the required PublishStrategy it inherits.
 */
namespace EvriLix.Shared.Data.Messages.Authentication;

public class AuthenticationErrorMessage : CustomPublisherNotification
{
    public required string ErrorMessage { get; set; }
}
