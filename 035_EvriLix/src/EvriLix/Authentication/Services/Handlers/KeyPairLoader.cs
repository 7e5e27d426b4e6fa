/*
 * Loads the user's key pair at most once. If the key-pair manager already holds one, it returns
 * success at once. Otherwise it fetches vault identities, takes the first identity's first key,
 * stores it in the manager and returns success. An empty identity list yields the no-identity
 * result, and an HTTP 401 during the fetch yields unauthorized. Irregular identity data, such as
 * several identities or identities with no keys or several keys, is sent to the exception handler
 * as a bug report without stopping the load.
 */
using System.Net;
using Microsoft.Extensions.Logging;
using EvriLix.Authentication.Contracts.Handlers;
using EvriLix.Authentication.Contracts.KeyPair;
using EvriLix.Authentication.Models.Identity;
using EvriLix.Authentication.Models.ReturnTypes;
using EvriLix.Authentication.Utilities;
using EvriLix.Shared.Contracts.Authentication;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared.Data.Enums;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;

namespace EvriLix.Authentication.Services.Handlers;

internal class KeyPairLoader: IKeyPairLoader
{
    private readonly IExceptionHandler<KeyPairLoader> _exceptionHandler;
    private readonly IKeyPairApiService _keyPairApiService;
    private readonly IUserKeyPairManager _keyPairManager;
    private readonly ILogger<KeyPairLoader> _logger;

    public KeyPairLoader(
        IExceptionHandler<KeyPairLoader> exceptionHandler,
        IKeyPairApiService keyPairApiService,
        IUserKeyPairManager keyPairManager,
        ILogger<KeyPairLoader> logger
    )
    {
        _keyPairApiService = keyPairApiService;
        _exceptionHandler = exceptionHandler;
        _keyPairManager = keyPairManager;
        _logger = logger;
    }

    public async Task<KeyPairLoadResult> LoadKeyPair()
    {
        // An initialized manager means no identities are fetched again.
        if (_keyPairManager.IsKeyPairInitialized())
        {
            _logger.LogInformation("Key pair is already set, skipping handler.");

            return KeyPairLoadResult.GetSuccess();
        }

        try
        {
            VaultIdentityResponse[] identities = await _keyPairApiService.GetUserIdentitiesSilent();
            
            if (identities.Length == 0)
            {
                _logger.LogInformation("User does not have any vault identities");

                return KeyPairLoadResult.GetNoIdentity();
            }

            // Only the first identity is used; any extra identities are only reported below.
            VaultIdentityResponse correctIdentity = identities[0];
            
            // A first identity without keys cannot give a key pair, so this throws, and the
            // exception is not caught here, so it reaches the caller.
            if (correctIdentity.Keys == null || correctIdentity.Keys.Length == 0)
                throw new MissingIdentityKeyException(correctIdentity.Id);

            // Reached only once the first identity is known to have a key, so these reports never
            // block the load.
            LogCorruptedIdentity(identities);
            
            UserKeyPair keyPair = correctIdentity.Keys[0].ToUserKeyPair();

            _keyPairManager.InitializeKeyPair(keyPair);

            return KeyPairLoadResult.GetSuccess();
        }
        catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.Unauthorized)
        {
            return KeyPairLoadResult.GetUnauthorized();
        }
    }

    private void LogCorruptedIdentity(VaultIdentityResponse[] identities)
    {
        // For example, two identities where the second has no keys produce one multiple-identities
        // report plus one missing-key report.
        if (identities.Length != 1)
        {
            LogFailure(new MultipleIdentitiesException(identities.SelectToArray(identity => identity.Id)));
        }

        foreach (VaultIdentityResponse identity in identities)
        {
            if (identity.Keys == null || identity.Keys.Length == 0)
            {
                LogFailure(new MissingIdentityKeyException(identity.Id));
            }
            else if (identity.Keys.Length != 1)
            {
                LogFailure(new MultipleIdentityKeysException(identity.Id, identity.Keys.SelectToArray(key => key.Id)));
            }
        }
    }

    private void LogFailure(Exception exception)
    {
        // Recorded as an error with a bug report, while neither the crash handler nor a
        // notification is shown.
        var options = new ExceptionHandlerOptions
        {
            DisplayMessage = exception.Message,
            SendBugReport = true,
            Severity = ExceptionSeverity.Error,
            ShowCrashHandler = false,
            ShowNotification = false
        };
        
        _exceptionHandler.Handle(exception, options);
    }
}
