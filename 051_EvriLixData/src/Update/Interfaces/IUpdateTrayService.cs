using System.Threading.Tasks;
using EvriLix.Core.Functional;
using EvriLix.Data.Enums;
using EvriLix.Data.Models;
using EvriLix.Data.Update.Models;

namespace EvriLix.Data.Update.Interfaces
{
    /// <summary>
    /// The tray's update service, which the app calls over IPC.
    /// </summary>
    public interface IUpdateTrayService
    {
        Task<Result> CheckForUpdates(CheckForUpdatesArgs arguments);

        /// <summary>
        /// Null when the update service could not be reached.
        /// </summary>
        Task<ReleaseInfo> GetLatestRelease(UpdateChannel channel);
    }
}
