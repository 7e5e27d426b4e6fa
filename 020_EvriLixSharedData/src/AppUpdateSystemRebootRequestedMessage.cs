/*
 * Empty MediatR notification; handlers receive no data beyond the notification type itself.
 */
using MediatR;

namespace EvriLix.Shared.Data;

public class AppUpdateSystemRebootRequestedMessage : INotification { }
