using MediatR;

namespace EvriLix.Shared.Data.Messages;

/// <summary>
/// Notifies UI that NPS form will be displayed
/// </summary>
public class NpsFormRequested : INotification;
