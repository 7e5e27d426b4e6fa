using MediatR;

namespace EvriLix.Shared;

// When using ssoController.Lock the shutdown hooks are being executed and this causes Mediator warnings (IServiceProvider cannot be resolved, cast exception).
// Explanation is that MediatorServiceProvider shares lifetime with our Autofac scope, but in this case execution path is still in our code and it's too late to get warm shutdown.

/// <summary>
/// Decorator over actual <see cref="IMediator"/> which is aware of service provider shutdown.
/// </summary>
internal class ShutdownAwareMediator : IMediator
{
    /// <summary>
    /// Only Publish is gated on shutdown; Send and CreateStream always pass through, so a request
    /// made during scope ending still resolves from the ending scope.
    /// </summary>
    private readonly IMediator _inner;
    private readonly MediatorServiceProvider _serviceProvider;

    /// <summary>
    /// The provider must be the same instance the inner mediator uses, or the shutdown flag will
    /// not match the scope that is ending.
    /// </summary>
    public ShutdownAwareMediator(IMediator inner, MediatorServiceProvider serviceProvider)
    {
        _inner = inner;
        _serviceProvider = serviceProvider;
    }

    public Task Publish<TNotification>(TNotification notification, CancellationToken cancellationToken = default)
        where TNotification : INotification
    {
        // If _serviceProvider is shutting down the code path is probably coming from our Shutdown cleanup logic,
        // we just return early as there is nothing to do anyways.
        if (!_serviceProvider.IsScopeEnding)
        {
            return _inner.Publish(notification, cancellationToken);
        }

        // A notification published after the scope begins ending is dropped silently, with no
        // handlers run and no error.
        return Task.CompletedTask;
    }

    public Task Publish(object notification, CancellationToken cancellationToken = default)
    {
        // Same shutdown check as the generic overload, so both publish paths behave alike.
        if (!_serviceProvider.IsScopeEnding)
        {
            return _inner.Publish(notification, cancellationToken);
        }

        return Task.CompletedTask;
    }

    public Task<TResponse> Send<TResponse>(IRequest<TResponse> request, CancellationToken cancellationToken = default)
    {
        return _inner.Send(request, cancellationToken);
    }

    public Task Send<TRequest>(TRequest request, CancellationToken cancellationToken = default) where TRequest : IRequest
    {
        return _inner.Send<TRequest>(request, cancellationToken);
    }

    public Task<object?> Send(object request, CancellationToken cancellationToken = default)
    {
        return _inner.Send(request, cancellationToken);
    }

    public IAsyncEnumerable<TResponse> CreateStream<TResponse>(IStreamRequest<TResponse> request, CancellationToken cancellationToken = default)
    {
        return _inner.CreateStream(request, cancellationToken);
    }

    public IAsyncEnumerable<object?> CreateStream(object request, CancellationToken cancellationToken = default)
    {
        return _inner.CreateStream(request, cancellationToken);
    }
}
