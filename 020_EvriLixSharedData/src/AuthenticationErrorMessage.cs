/*
 * Carries a required, settable error text plus the inherited required PublishStrategy;
 * initializers must set both.
 */
namespace EvriLix.Shared.Data;

public class AuthenticationErrorMessage : CustomPublisherNotification
{
    public required string ErrorMessage { get; set; }
}
