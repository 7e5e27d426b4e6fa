using MediatR;

namespace EvriLix.Shared.Data.Messages;

/// <summary>
/// Set selected settings tab
/// </summary>
public class SettingsTabChangedMessage : INotification
{
    /// <summary>
    /// Tab id is a plain int with no range check here.
    /// </summary>
    public int SelectedTabId { get; set; }
}
