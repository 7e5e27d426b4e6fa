/*
 * MediatR notification with no data; handlers react only to its type.
 */
using MediatR;

namespace EvriLix.Shared.Data.Messages.Authentication;

public class UserKeyPairUnlockedMessage : INotification;
