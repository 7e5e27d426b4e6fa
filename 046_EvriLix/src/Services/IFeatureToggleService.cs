/*
 * Declares asynchronous on/off checks for four features: forced update, cloud-to-local and
 * local-to-cloud conversion, and cloud sharing.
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
    }
}
