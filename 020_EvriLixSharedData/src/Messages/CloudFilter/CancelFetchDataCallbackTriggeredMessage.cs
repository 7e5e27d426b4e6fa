/*
 * MediatR notification carrying the path whose fetch-data callback was cancelled.
 */
using MediatR;

namespace EvriLix.Shared.Data.Messages.CloudFilter;

public class CancelFetchDataCallbackTriggeredMessage : INotification
{
    public required string Path { get; init; }
}
