/*
 * A chain step that checks whether the chain may go on. If the named server pipe is not valid, it
 * logs and returns true without checking for a forced update. Otherwise it asks the activation
 * service to activate a forced update if needed, and returns false when one was activated.
 */
using System.Threading.Tasks;
using EvriLix.Core.Pipe.Interface;
using EvriLix.Data.Tray.Contracts.Chain;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Utils;

namespace EvriLix.SysTray.Services.Update.ForceUpdate {
    [AppScope(Scope.Singleton, true, AppUsing.SysTray)]
    public class ForceUpdateChainHandler : IChainHandler
    {
        private readonly IForceUpdateActivationService _forceUpdateActivationService;
        private readonly IPipeValidationService _pipeValidationService;
        private readonly IMelranexLogger _logger;

        public ForceUpdateChainHandler(IForceUpdateActivationService forceUpdateActivationService,
                                       IPipeValidationService pipeValidationService,
                                       IMelranexLogger logger) {
            _forceUpdateActivationService = forceUpdateActivationService;
            _pipeValidationService = pipeValidationService;
            _logger = logger;
        }

        public int OrderNo => 100;

        public async Task<bool> Handle() {
            var isClientAlive = _pipeValidationService.IsServerPipeValid("evrilix-app\\\\routing-ipc");
            if (!isClientAlive) {
                _logger.Info("Authentication CoR: skipping Force Update check, because client is not alive");
                // Returning true lets the chain continue when no client answers on the pipe.
                return true;
            }

            var isForceUpdateActivated = await _forceUpdateActivationService.ActivateForceUpdateIfNeeded();
            // The result is inverted: an activated forced update returns false and halts the
            // chain, and no activation returns true.
            return !isForceUpdateActivated;
        }
    }
}
