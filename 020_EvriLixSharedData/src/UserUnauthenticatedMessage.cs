/*
 * Empty MediatR notification; the type itself is the signal.
 */
using MediatR;

namespace EvriLix.Shared.Data;

public class UserUnauthenticatedMessage : INotification { }
