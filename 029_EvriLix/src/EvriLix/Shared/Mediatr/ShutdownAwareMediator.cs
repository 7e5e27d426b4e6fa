/*
 * Wraps another IMediator and drops notifications once the scope behind MediatorServiceProvider
 * has begun ending. From then on, both Publish overloads return a completed task without reaching
 * any handler. Requests and streams are forwarded in every case, so Send and CreateStream keep
 * working during shutdown.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MediatR;

namespace EvriLix.Shared.Mediatr;

internal class ShutdownAwareMediator : IMediator
{
    private readonly IMediator _inner;
    private readonly MediatorServiceProvider _serviceProvider;

    public ShutdownAwareMediator(IMediator inner, MediatorServiceProvider serviceProvider)
    {
        _inner = inner;
        _serviceProvider = serviceProvider;
    }

    public Task Publish<TNotification>(TNotification notification, CancellationToken cancellationToken = default)
        where TNotification : INotification
    {
        // The flag is checked once at the call, so a publish that started before the scope began
        // ending still runs through the inner mediator.
        return _serviceProvider.IsScopeEnding ? Task.CompletedTask : _inner.Publish(notification, cancellationToken);
    }

    public Task Publish(object notification, CancellationToken cancellationToken = default)
    {
        return _serviceProvider.IsScopeEnding ? Task.CompletedTask : _inner.Publish(notification, cancellationToken);
    }

    /// <summary>
    /// Send is not gated, so request handlers stay reachable while the scope ends.
    /// </summary>
    public Task<TResponse> Send<TResponse>(IRequest<TResponse> request, CancellationToken cancellationToken = default)
    {
        return _inner.Send(request, cancellationToken);
    }

    public Task Send<TRequest>(TRequest request, CancellationToken cancellationToken = default)
        where TRequest : IRequest
    {
        return _inner.Send(request, cancellationToken);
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
