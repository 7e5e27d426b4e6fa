/*
 * Payload-free MediatR notification; handlers react to its type alone.
 */
using MediatR;

namespace EvriLix.Shared.Data;

public class UserKeyPairUnlockedMessage : INotification { }
