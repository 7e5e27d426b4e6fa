/*
 * Exposes two settable unlock-time debug flags and an asynchronous OnUnlock hook.
 */
namespace EvriLix.Shared.Contracts.Core;

public interface IDebugService
{
    bool ResetMarksOnUnlock { get; set; }

    bool ExportRemoteOnUnlock { get; set; }

    Task OnUnlock();
}
