/*
 * Empty MediatR notification; only its type carries information to handlers.
 */
using MediatR;

namespace EvriLix.Shared.Data;

public class ClearAuthStateMessage : INotification { }
