using System.Threading.Tasks;
using Melranex.Common.Classes;
using EvriLix.Data.Update.Enums;

namespace EvriLix.Services.UpdaterService
{
    /// <summary>
    /// Asks the user about the updater's findings and tells what it did.
    /// </summary>
    public interface IUpdateMessagingService
    {
        UpdateAction AppUpdatesFoundSync(UpdateInfo updateInfo);
        Task AppUpdateInstalled();
        Task AppShutdownRequired(UpdateInfo updateInfo);
        Task SystemRebootRequired();
        Task NoAppUpdatesFound();
    }
}
