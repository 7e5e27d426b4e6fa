/*
 * MediatR notification with one success flag, false when left uninitialized.
 */
using MediatR;

namespace EvriLix.Shared.Data;

public class InitChainFinishedMessage : INotification
{
    public bool IsSuccessful { get; init; }
}
