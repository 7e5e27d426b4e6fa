/*
 * Payload-free MediatR notification whose type alone is the event.
 */
using MediatR;

namespace EvriLix.Shared.Data.Messages.Authentication;

public class UserUnauthenticatedMessage : INotification;
