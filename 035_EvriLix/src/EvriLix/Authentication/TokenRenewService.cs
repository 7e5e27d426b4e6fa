/*
 * Serializes token renewals so that concurrent callers do not spend the same refresh token twice.
 * Each public method checks a fast path, waits on a single-slot semaphore, checks the state again
 * under the lock and then calls Renew. Renew requests new tokens bound to the given device id, or
 * to none, and saves them through the token manager. A NotFound response wipes the stored tokens;
 * any other failure returns false and leaves the tokens as they were.
 */
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.V4;
using System.Net;
using Microsoft.Extensions.Logging;

namespace EvriLix.Authentication;

internal class TokenRenewService(
    ITokenManager tokenManager,
    ITokenApiService tokenApiService,
    IExceptionHandler<TokenRenewService> exceptionHandler,
    ILogger<TokenRenewService> logger)
    : ITokenRenewService
{
    /// <summary>
    /// One permit shared by all three public methods; Renew expects its caller to hold it.
    /// </summary>
    private readonly SemaphoreSlim _renewalSemaphore = new SemaphoreSlim(1, 1);

    public async Task<bool> TryRenewToken(CancellationToken token = default)
    {
        if (string.IsNullOrEmpty(tokenManager.RefreshToken))
        {
            return false;
        }
        logger.LogDebug("Trying to renew token");
        // Captured before waiting. Example: callers A and B both read r1, and A renews it to r2; B
        // then sees r2 differs from r1 and returns true without calling the API.
        var currentRefreshToken = tokenManager.RefreshToken;
        await _renewalSemaphore.WaitAsync(token);
        try
        {
            // Empty after the wait means another caller's renewal got NotFound and deleted the
            // tokens.
            if (string.IsNullOrEmpty(tokenManager.RefreshToken))
            {
                logger.LogDebug("Another thread tried to refresh token and failed.");
                return false;
            }
            if (currentRefreshToken != tokenManager.RefreshToken)
            {
                logger.LogDebug("Another thread already refreshed the token, early return.");
                return true;
            }

            return await Renew(tokenManager.CurrentDeviceId, token);
        }
        finally
        {
            _renewalSemaphore.Release();
        }
    }

    public async Task<bool> TryBindDevice(DeviceIdentifier deviceId, CancellationToken token = default)
    {
        // Already bound to this device, so no lock or request is needed.
        if (tokenManager.CurrentDeviceId == deviceId)
        {
            return true;
        }
        await _renewalSemaphore.WaitAsync(token);
        try
        {
            if (string.IsNullOrEmpty(tokenManager.RefreshToken))
            {
                return false;
            }

            // Checked again because another caller may have bound the same device while this one
            // waited.
            if (tokenManager.CurrentDeviceId == deviceId)
            {
                return true;
            }

            return await Renew(deviceId, token);
        }
        finally
        {
            _renewalSemaphore.Release();
        }
    }

    public async Task<bool> TryUnbindDevice(CancellationToken token = default)
    {
        if (tokenManager.CurrentDeviceId is null)
        {
            return true;
        }
        await _renewalSemaphore.WaitAsync(token);
        try
        {
            if (string.IsNullOrEmpty(tokenManager.RefreshToken))
            {
                return false;
            }

            if (tokenManager.CurrentDeviceId is null)
            {
                return true;
            }

            // A null device id makes Renew request a bootstrap token, which drops the device
            // binding.
            return await Renew(null, token);
        }
        finally
        {
            _renewalSemaphore.Release();
        }
    }

    private async Task<bool> Renew(DeviceIdentifier? deviceId, CancellationToken token)
    {
        try
        {
            if (deviceId is { } id)
            {
                // The null-forgiving operator relies on the caller having checked RefreshToken
                // while holding the semaphore.
                var response = await tokenApiService.RenewToken(tokenManager.RefreshToken!, id, token);
                tokenManager.SaveDeviceBoundToken(DeviceBoundToken.Create(response.AccessToken, id), response.RenewToken);
            }
            else
            {
                var response = await tokenApiService.RenewBootstrapToken(tokenManager.RefreshToken!, token);
                tokenManager.SaveBootstrapToken(BootstrapToken.Create(response.AccessToken), response.RenewToken);
            }
            logger.LogInformation("Token renewed successfully");
            return true;
        }
        catch (HttpRequestException e) when (e.StatusCode == HttpStatusCode.NotFound)
        {
            // Deleting the tokens makes later TryRenewToken calls return false immediately instead
            // of retrying with a rejected token.
            exceptionHandler.HandleAsWarning(e, "Token renew failed. Renew token is no longer valid, clearing tokens.");
            tokenManager.DeleteTokens();
            return false;
        }
        catch (Exception ex)
        {
            // Other errors raised during the request or the save, cancellation included, are only
            // reported, and the stored tokens are kept for a later attempt.
            exceptionHandler.HandleAsWarning(ex, "Token renew failed");
            return false;
        }
    }
}
