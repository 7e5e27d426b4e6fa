/*
 * Loads the user's key pair from the backend's list of vault identities, using the first key of
 * the first identity. An empty list yields a no-identity result and a 401 response yields an
 * unauthorized result. Other request failures propagate. Irregular data on any identity is filed
 * as a bug report without stopping the load.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;
using System.Net;
using System.Net.Http;

namespace EvriLix.Authentication;

internal class UserKeyPairLoadService(
    IKeyPairApiService keyPairApiService,
    ILogger<UserKeyPairLoadService> logger,
    IExceptionHandler<UserKeyPairLoadService> exceptionHandler)
    : IUserKeyPairLoadService
{
    public async Task<KeyPairLoadResult> LoadKeyPair()
    {
        try
        {
            var identities = await keyPairApiService.GetUserIdentitiesSilent();

            if (identities.Length == 0)
            {
                logger.LogInformation("User does not have any vault identities");
                return KeyPairLoadResult.GetNoIdentity();
            }

            // Only the first identity is used. If it has no keys, the exception leaves this
            // method, since the catch below only handles 401.
            var identity = identities[0];
            if (identity.Keys == null || identity.Keys.Length == 0)
            {
                throw new MissingIdentityKeyException(identity.Id);
            }

            // This runs after the first identity passed its check, so it only reports. For
            // example, two identities with one key each still load the first key, but a
            // MultipleIdentitiesException is filed.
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
        if (identities.Length != 1)
        {
            LogFailure(new MultipleIdentitiesException(identities.SelectToArray(i => i.Id)));
        }

        foreach (var identity in identities)
        {
            if (identity.Keys == null || identity.Keys.Length == 0)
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
        // Reports go out as errors with a bug report, but show neither a crash dialog nor a
        // notification.
        var exceptionHandlerOptions = new ExceptionHandlerOptions
        {
            DisplayMessage = exception.Message,
            SendBugReport = true,
            Severity = ExceptionSeverity.Error,
            ShowCrashHandler = false,
            ShowNotification = false,
        };

        exceptionHandler.Handle(exception, exceptionHandlerOptions);
    }
}
