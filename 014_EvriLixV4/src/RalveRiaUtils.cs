/*
 * Awaits ralveria's crash utility for debugging, without resuming on the captured context.
 */
using System.Threading.Tasks;

using EvriLix.Shared.Contracts;

namespace EvriLix.V4;

internal class RalveRiaUtils : IRalveRiaUtils
{
    public async Task CrashForDebug()
    {
        await ralveria.Utils.CrashCrashBaby().ConfigureAwait(false);
    }
}
