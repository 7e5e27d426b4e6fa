/*
 * Notification type with no members of its own, derived from CustomPublisherNotification.
 */
namespace EvriLix.Shared.Data.Messages.Authentication;

public class ValidUserAuthenticatedMessage : CustomPublisherNotification;
