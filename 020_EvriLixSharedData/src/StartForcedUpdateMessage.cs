/*
 * Empty MediatR notification; its meaning comes solely from the class.
 */
using MediatR;

namespace EvriLix.Shared.Data;

public class StartForcedUpdateMessage : INotification { }
