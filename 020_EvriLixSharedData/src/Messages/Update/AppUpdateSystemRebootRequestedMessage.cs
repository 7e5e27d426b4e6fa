/*
 * MediatR notification with no data; its type alone is the signal.
 */
using MediatR;

namespace EvriLix.Shared.Data.Messages.Update;

public class AppUpdateSystemRebootRequestedMessage : INotification { }
