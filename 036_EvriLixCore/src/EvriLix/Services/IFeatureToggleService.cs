/*
 * Declares five asynchronous yes-or-no checks that callers await before deciding whether to offer
 * each optional behavior.
 */
using System.Threading.Tasks;

namespace EvriLix.Services 
{
    public interface IFeatureToggleService 
    {
        Task<bool> IsForceUpdateEnabled();

        Task<bool> IsCloudToLocalConvertEnabled();

        Task<bool> IsLocalToCloudConvertEnabled();

        Task<bool> IsCloudShareEnabled();

        Task<bool> IsWindowsHelloEnabled();
    }
}
