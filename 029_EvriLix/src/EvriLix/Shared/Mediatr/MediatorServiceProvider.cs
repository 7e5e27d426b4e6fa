/*
 * Adapts an Autofac lifetime scope to IServiceProvider for MediatR. It also sets a flag once that
 * scope starts ending, which ShutdownAwareMediator reads to stop publishing; Dispose detaches the
 * event handler.
 */
using System;
using Autofac;
using Autofac.Core.Lifetime;

namespace EvriLix.Shared.Mediatr;

internal class MediatorServiceProvider : IServiceProvider, IDisposable
{
    private readonly ILifetimeScope _scope;

    private volatile bool _isScopeEnding;

    public MediatorServiceProvider(ILifetimeScope scope)
    {
        _scope = scope;
        _scope.CurrentScopeEnding += OnScopeEnding;
    }

    public bool IsScopeEnding => _isScopeEnding;

    public object GetService(Type serviceType) => _scope.Resolve(serviceType);

    public void Dispose() => _scope.CurrentScopeEnding -= OnScopeEnding;

    private void OnScopeEnding(object? sender, LifetimeScopeEndingEventArgs args)
    {
        _isScopeEnding = true;
    }
}
