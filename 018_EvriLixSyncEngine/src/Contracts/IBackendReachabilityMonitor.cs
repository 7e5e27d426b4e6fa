/*
 * Declares a start call returning an R3 observable stream of boolean reachability values.
 */
using R3;

namespace EvriLix.SyncEngine.Contracts;

internal interface IBackendReachabilityMonitor
{
    Observable<bool> Start();
}
