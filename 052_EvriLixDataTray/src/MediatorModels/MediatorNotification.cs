using MediatR;

namespace EvriLix.Data.Tray.MediatorModels;

/// <summary>
/// A notification that chooses how it is published: by default without waiting for its handlers.
/// </summary>
public abstract class MediatorNotification : INotification
{
    public PublishStrategy PublishStrategy { get; set; } = PublishStrategy.ParallelNoWait;
}
