/*
 * MediatR notification with no data; its type alone is the signal to handlers.
 */
using MediatR;

namespace EvriLix.Shared.Data.Messages.Authentication;

public class ClearAuthStateMessage : INotification;
