/*
 * Notification with no members of its own; initializers must still set the inherited required
 * PublishStrategy.
 */
namespace EvriLix.Shared.Data;

public class LoginRequestedMessage : CustomPublisherNotification { }
