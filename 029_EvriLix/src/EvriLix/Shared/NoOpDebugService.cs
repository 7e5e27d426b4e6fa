/*
 * Inert IDebugService: both flags always read false, assignments are discarded, and OnUnlock
 * completes immediately without doing any work.
 */
using System.Threading.Tasks;
using EvriLix.Shared.Contracts;

namespace EvriLix.Shared;

internal class NoOpDebugService : IDebugService
{
    public bool ResetMarksOnUnlock
    {
        get => false;
        set { }
    }

    public bool ExportRemoteOnUnlock
    {
        get => false;
        set { }
    }

    public Task OnUnlock() => Task.CompletedTask;
}
