/*
 * Handles the tray's force-update gRPC request by passing each call to the activation service,
 * which decides whether the screen is shown.
 */
using System;
using EvriLix.Data.Update.Interfaces;
using EvriLix.Logging.Interfaces;
using System.Threading.Tasks;
using EvriLix.Core.Contracts;
using Melranex.Communication.Ipc.Annotations;
using System.ServiceModel;
using EvriLix.Logging.Enums;
using EvriLix.Core.Configuration.Interface;
using EvriLix.SysTray.Services.Update.ForceUpdate;

namespace EvriLix.SysTray.Services.Update.ForceUpdate
{
    public class ForceUpdateTrayGrpcService
        : IGrpcService<EvriLix.Data.Update.Interfaces.IForceUpdateTrayGrpcService>, EvriLix.Data.Update.Interfaces.IForceUpdateTrayGrpcService
    {
        private readonly IForceUpdateActivationService _forceUpdateActivationService;

        public ForceUpdateTrayGrpcService(IForceUpdateActivationService forceUpdateActivationService)
        {
            _forceUpdateActivationService = forceUpdateActivationService;
        }

        public async Task ActivateForceUpdateIfRequired()
        {
            // Completes once the activation service returns; a skipped activation and a logged
            // failure both look like plain success to the caller.
            await _forceUpdateActivationService.ActivateForceUpdateIfNeeded();
        }
    }
}
