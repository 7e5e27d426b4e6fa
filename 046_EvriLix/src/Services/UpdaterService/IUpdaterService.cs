/*
 * Declares the update workflow: start and stop the updater, check for updates, and receive a
 * callback for each outcome (found, downloaded, none found, installed, or needing an app shutdown
 * or a reboot). Two properties expose availability and channel.
 */
using System.Threading.Tasks;
using Melranex.Communication.UpdateService.Data.Json;
using Melranex.Common.Classes;
using EvriLix.Core.Communication.Models;
using EvriLix.Data.Enums;

namespace EvriLix.Services.UpdaterService
{
    public interface IUpdaterService
    {
        public bool UpdaterAvailable { get; }

        public UpdateChannel UpdateChannel { get; }

        Task Initialize();

        void Shutdown();

        Task<bool> CheckForUpdates();

        void UpdatesFound(UpdateFoundMessage updateInfo);

        void UpdatesDownloaded(UpdateDownloadedMessage updateInfo);

        void NoUpdatesFound();

        void AppShutdownRequired(UpdateInstallResultMessage updateInfo);

        void SystemRebootRequired();

        void UpdatesInstalled(UpdateInstallResultMessage updateInfo);

        void VerifyAndStartUpdateWithShutdown(UpdateInfo updateInfo);
    }
}
