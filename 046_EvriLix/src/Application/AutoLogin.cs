/*
 * Tries to sign in from persisted credentials and reports success as a boolean. Start limits the
 * authentication call with a cancellation token that fires after Constants.TimeoutTime. Any
 * exception from the call is logged and turned into false, so callers never see it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Core.Authentication;
using EvriLix.Data.Defaults;
using EvriLix.Logging;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Application
{
    [AppScope]
    public class AutoLogin
    {
        private readonly IPersistedAuthenticator _userAuthenticator;
        private readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();

        public AutoLogin(IPersistedAuthenticator userAuthenticator)
        {
            _userAuthenticator = userAuthenticator;
        }

        public async Task<bool> Start()
        {
            try
            {
                // The using declaration disposes the token source when the try block exits, which
                // is after the awaited call has finished.
                using var timeoutCts = new CancellationTokenSource(Constants.TimeoutTime);
                var authenticationResult = await _userAuthenticator.Authenticate(timeoutCts.Token);

                return authenticationResult.Success;
            }
            catch (Exception e)
            {
                _logger.Error("Failed to automatically login", e);

                return false;
            }
        }
    }
}
