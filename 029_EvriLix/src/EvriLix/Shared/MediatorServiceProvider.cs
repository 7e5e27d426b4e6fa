using Autofac;
using Autofac.Core.Lifetime;
using Autofac.Features.Decorators;
using MediatR;

namespace EvriLix.Shared;

/// <summary>
/// Types which have many requests or notifications should Inject IServiceProvider parameter and resolve Mediator in constructor.
/// <para/>
/// This avoids dependency on a Singleton (Mediator) but forces the lifetime of Mediator within IServiceProvider.
/// </summary>
// https://github.com/jbogard/MediatR/blob/master/src/MediatR/ServiceFactory.cs
#pragma warning disable S3881 // "IDisposable" should be implemented correctly
internal class MediatorServiceProvider : IServiceProvider, IDisposable
{
    private readonly ILifetimeScope _scope;

    /// <summary>
    /// Volatile because the scope-ending event may be raised on a different thread from the one
    /// reading IsScopeEnding.
    /// </summary>
    private volatile bool _isScopeEnding;

    public MediatorServiceProvider(ILifetimeScope scope)
    {
        _scope = scope;
        // The handler is removed in Dispose so the scope does not keep this provider alive.
        _scope.CurrentScopeEnding += OnScopeEnding;
    }

    public bool IsScopeEnding => _isScopeEnding;

    /// <summary>
    /// Gets a decorated Service from current lifetime scope.
    /// </summary>
    public object GetService(Type serviceType)
    {
        // Resolves from the scope it was built with, so decorators and lifetimes registered there
        // apply.
        return _scope.Resolve(serviceType);
    }

    public void Dispose()
    {
        _scope.CurrentScopeEnding -= OnScopeEnding;
    }

    private void OnScopeEnding(object? sender, LifetimeScopeEndingEventArgs args)
    {
        // One-way flag: once set it is never cleared, and publishing stays off for the rest of
        // this provider's life.
        _isScopeEnding = true;
    }
}
#pragma warning restore S3881
