/*
 * MediatR notification with no data; its type is the only signal.
 */
using MediatR;

namespace EvriLix.Shared.Data.Messages;

public class ClearFinishedJobsMessage : INotification { }
