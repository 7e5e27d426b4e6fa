/*
 * Notification type that adds no members beyond CustomPublisherNotification's.
 */
namespace EvriLix.Shared.Data.Messages.Authentication;

public class UserKeyPairUpdatedMessage : CustomPublisherNotification;
