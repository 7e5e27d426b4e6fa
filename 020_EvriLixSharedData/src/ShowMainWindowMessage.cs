/*
 * Member-less MediatR notification; handlers need nothing beyond its type.
 */
using MediatR;

namespace EvriLix.Shared.Data;

public class ShowMainWindowMessage : INotification { }
