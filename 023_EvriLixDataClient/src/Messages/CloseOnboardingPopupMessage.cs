// ReSharper disable once CheckNamespace
namespace EvriLix.Data.Client.Messages;

/// <summary>
/// Marker message with no data, asking the onboarding popup to close.
/// </summary>
public class CloseOnboardingPopupMessage
{
}
