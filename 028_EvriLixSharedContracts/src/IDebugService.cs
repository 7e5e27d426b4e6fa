/*
 * Runs an async unlock handler, governed by two settable flags for marks and remote export.
 */
using System.Threading.Tasks;

namespace EvriLix.Shared.Contracts
{
    public interface IDebugService
    {
        bool ResetMarksOnUnlock { get; set; }

        bool ExportRemoteOnUnlock { get; set; }

        Task OnUnlock();
    }
}
