/*
 * Empty MediatR notification; it conveys meaning only through its type.
 */
using MediatR;

namespace EvriLix.Shared.Data;

public class BackgroundUpdateAppShutdownRequestedMessage : INotification { }
