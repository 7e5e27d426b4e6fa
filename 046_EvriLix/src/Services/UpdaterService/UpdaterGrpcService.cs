/*
 * Service endpoint for the updater that forwards each callback unchanged to
 * IUpdateMessagingService, so both entry points share one set of dialogs and the same force-update
 * flag.
 */
using System.Threading.Tasks;
using Melranex.Common.Classes;
using Melranex.Communication.Ipc.Annotations.Attributes;
using EvriLix.Core.Contracts;
using EvriLix.Data.Update.Enums;
using EvriLix.Data.Update.Interfaces;

// ReSharper disable once CheckNamespace

namespace EvriLix.Services.UpdaterService
{
    [MelranexService]
    public class UpdaterGrpcService : IUpdateMessagingGrpcService
    {
        private readonly IUpdateMessagingService _updateMessagingService;

        public UpdaterGrpcService(IUpdateMessagingService updateMessagingService)
        {
            _updateMessagingService = updateMessagingService;
        }

        public Task AppShutdownRequired(UpdateInfo updateInfo)
        {
            return _updateMessagingService.AppShutdownRequired(updateInfo);
        }

        public Task AppUpdateInstalled()
        {
            return _updateMessagingService.AppUpdateInstalled();
        }

        public Task<UpdateAction> AppUpdatesFound(UpdateInfo updateInfo)
        {
            // Calls the synchronous variant, so the release-notes dialog blocks this call before a
            // completed task is returned; the result matches AppUpdatesFound on the messaging
            // service.
            return Task.FromResult(_updateMessagingService.AppUpdatesFoundSync(updateInfo));
        }

        public Task NoAppUpdatesFound()
        {
            return _updateMessagingService.NoAppUpdatesFound();
        }

        public Task SystemRebootRequired()
        {
            return _updateMessagingService.SystemRebootRequired();
        }
    }
}
