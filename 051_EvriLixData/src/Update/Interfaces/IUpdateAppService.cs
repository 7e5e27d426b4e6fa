/*
 * Callbacks for the stages of an app update check; only the found and downloaded stages answer
 * with an UpdateAction.
 */
using System.Threading.Tasks;
using Melranex.Common.Classes;
using EvriLix.Data.Update.Enums;

namespace EvriLix.Data.Update.Interfaces
{
    public interface IUpdateAppService {
        Task<UpdateAction> AppUpdatesFound(UpdateInfo updateInfo);
        Task<UpdateAction> AppUpdatesDownloaded(UpdateInfo updateInfo);
        Task AppUpdateInstalled();
        Task AppShutdownRequired(UpdateInfo updateInfo);
        Task SystemRebootRequired();
        Task NoAppUpdatesFound();
    }
}
