/*
 * Empty MediatR notification; publishing it just invokes this type's handlers.
 */
using MediatR;

namespace EvriLix.Shared.Data;

public class UserKeyPairCreatedMessage : INotification { }
