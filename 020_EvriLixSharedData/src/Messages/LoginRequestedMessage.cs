namespace EvriLix.Shared.Data.Messages;

/// <summary>
/// Triggers login flow.
/// </summary>
public class LoginRequestedMessage : CustomPublisherNotification;
