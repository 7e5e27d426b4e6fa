/*
 * Has no data apart from the required PublishStrategy it inherits from its base.
 */
namespace EvriLix.Shared.Data.Messages.Authentication;

public class LogoutErrorMessage : CustomPublisherNotification;
