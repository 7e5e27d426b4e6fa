/*
 * MediatR notification holding a settable integer tab id, which is zero by default.
 */
using MediatR;

namespace EvriLix.Shared.Data;

public class SettingsTabChangedMessage : INotification
{
    public int SelectedTabId { get; set; }
}
