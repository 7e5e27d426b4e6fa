/*
 * Exposes power events as an R3 observable stream for subscribers.
 */
using EvriLix.SyncEngine.Core.RunState;
using R3;

namespace EvriLix.SyncEngine.Contracts;

internal interface IPowerStateMonitor
{
    Observable<PowerEvent> Events { get; }
}
