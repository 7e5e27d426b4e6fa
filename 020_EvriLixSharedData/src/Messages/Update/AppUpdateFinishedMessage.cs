/*
 * Payload-free notification; handlers react only to its type.
 */
using MediatR;

namespace EvriLix.Shared.Data.Messages.Update;

public class AppUpdateFinishedMessage : INotification { }
