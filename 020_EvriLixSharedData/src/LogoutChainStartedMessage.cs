/*
 * Empty MediatR notification; handlers respond only to its type.
 */
using MediatR;

namespace EvriLix.Shared.Data;

public class LogoutChainStartedMessage : INotification { }
