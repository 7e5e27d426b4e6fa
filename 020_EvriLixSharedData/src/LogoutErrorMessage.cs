/*
 * Notification with no members beyond its inherited required PublishStrategy.
 */
namespace EvriLix.Shared.Data;

public class LogoutErrorMessage : CustomPublisherNotification { }
