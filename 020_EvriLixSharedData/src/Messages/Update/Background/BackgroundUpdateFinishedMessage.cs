/*
 * MediatR notification with no payload; its type alone is the event.
 */
using MediatR;

namespace EvriLix.Shared.Data.Messages.Update.Background;

public class BackgroundUpdateFinishedMessage : INotification { }
