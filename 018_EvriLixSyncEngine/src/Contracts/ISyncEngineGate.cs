/*
 * Starting the gate yields an observable stream of engine run states.
 */
using R3;
using EvriLix.SyncEngine.Core.RunState;

namespace EvriLix.SyncEngine.Contracts;

internal interface ISyncEngineGate
{
    Observable<EngineRunState> Start();
}
