/*
 * Notification pairing a required previous and new AppState, plus the inherited required
 * PublishStrategy.
 */
namespace EvriLix.Shared.Data;

public class ApplicationStateChanged : CustomPublisherNotification
{
    public required AppState OldState { get; init; }

    public required AppState NewState { get; init; }
}
