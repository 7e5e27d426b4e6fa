/*
 * MediatR notification with no payload; handlers react only to its publication.
 */
using MediatR;

namespace EvriLix.Shared.Data.Messages;

public class CheckConnectionMessage : INotification;
