/*
 * Fetches the user's vault identities and turns the first identity's first key into a load result,
 * distinguishing no identity, success and an Unauthorized response. Extra identities or keys do
 * not stop loading. Instead they are reported as critical failures through the exception handler,
 * with a bug report and no notification. HTTP errors other than Unauthorized propagate to the
 * caller.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using EvriLix.Authentication.Contracts.KeyPair;
using EvriLix.Authentication.Models.Identity;
using EvriLix.Authentication.Utilities;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared.Data.Enums;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;

namespace EvriLix.Authentication.Services.KeyPair;

internal class UserKeyPairLoadService(
    IKeyPairApiService keyPairApiService,
    ILogger<UserKeyPairLoadService> logger,
    IExceptionHandler<UserKeyPairLoadService> exceptionHandler)
    : IUserKeyPairLoadService
{
    private readonly IKeyPairApiService _keyPairApiService = keyPairApiService;
    private readonly ILogger<UserKeyPairLoadService> _logger = logger;
    private readonly IExceptionHandler<UserKeyPairLoadService> _exceptionHandler = exceptionHandler;

    public async Task<KeyPairLoadResult> LoadKeyPair()
    {
        try
        {
            // An HttpRequestException with status Unauthorized from this call is caught below and
            // mapped to an unauthorized result.
            VaultIdentityResponse[] identities = await _keyPairApiService.GetUserIdentitiesSilent();

            if (identities.Length == 0)
            {
                _logger.LogInformation("User does not have any vault identities");
                return KeyPairLoadResult.GetNoIdentity();
            }

            // Only the first identity is used, and any further identities matter only to the
            // report below.
            var identity = identities[0];

            // A first identity without keys cannot be loaded, so this case throws rather than only
            // being reported.
            if (identity.Keys is null || identity.Keys.Length == 0)
            {
                throw new MissingIdentityKeyException(identity.Id);
            }

            // The report runs after the first identity is known to have a key, so anomalies are
            // reported only when loading still succeeds.
            LogCorruptedIdentity(identities);

            return KeyPairLoadResult.GetSuccess(Mapper.ToUserKeyPair(identity.Keys[0]));
        }
        catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.Unauthorized)
        {
            return KeyPairLoadResult.GetUnauthorized();
        }
    }

    private void LogCorruptedIdentity(VaultIdentityResponse[] identities)
    {
        // Zero identities never reach here, because LoadKeyPair returns earlier in that case.
        if (identities.Length != 1)
        {
            LogFailure(new MultipleIdentitiesException(identities.SelectToArray(i => i.Id)));
        }

        foreach (var identity in identities)
        {
            if (identity.Keys is null || identity.Keys.Length == 0)
            {
                LogFailure(new MissingIdentityKeyException(identity.Id));
            }
            else if (identity.Keys.Length != 1)
            {
                LogFailure(new MultipleIdentityKeysException(identity.Id, identity.Keys.SelectToArray(i => i.Id)));
            }
        }
    }

    private void LogFailure(Exception exception)
    {
        // The failure is marked critical with a bug report but shows no crash handler and no
        // notification, so the user's flow continues.
        var exceptionOptions = new ExceptionHandlerOptions
        {
            DisplayMessage = exception.Message,
            SendBugReport = true,
            Severity = ExceptionSeverity.Critical,
            ShowCrashHandler = false,
            ShowNotification = false
        };
        _exceptionHandler.Handle(exception, exceptionOptions); //we would like unrecoverable corrupted states to be transferred server side
    }
}
