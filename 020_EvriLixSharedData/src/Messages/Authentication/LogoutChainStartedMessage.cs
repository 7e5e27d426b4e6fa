/*
 * MediatR notification with no payload; handlers react to its type alone.
 */
using MediatR;

namespace EvriLix.Shared.Data.Messages.Authentication;

public class LogoutChainStartedMessage : INotification;
