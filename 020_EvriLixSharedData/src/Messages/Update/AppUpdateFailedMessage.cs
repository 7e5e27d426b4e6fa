/*
 * MediatR notification with no data; its type alone is the event.
 */
using MediatR;

namespace EvriLix.Shared.Data.Messages.Update;

public class AppUpdateFailedMessage : INotification { }
