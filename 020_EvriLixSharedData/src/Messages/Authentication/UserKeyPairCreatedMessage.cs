/*
 * MediatR notification with no payload; receiving it is the whole signal.
 */
using MediatR;

namespace EvriLix.Shared.Data.Messages.Authentication;

public class UserKeyPairCreatedMessage : INotification;
