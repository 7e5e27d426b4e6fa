/*
 * Renews the stored access token with the refresh token. All renewals pass through one semaphore,
 * so a token renewed by one caller is reused by callers that were waiting rather than renewed
 * again. Renew chooses a device-bound renewal when a device id is present and a bootstrap renewal
 * otherwise. A 404 from the backend deletes every stored token, while other failures only return
 * false.
 */
using System.Net;
using Microsoft.Extensions.Logging;
using EvriLix.Authentication.Contracts.Token;
using EvriLix.Shared.Contracts.Authentication;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.V4;

namespace EvriLix.Authentication.Services.Token;

internal class TokenRenewService : ITokenRenewService
{
	private readonly ITokenManager _tokenManager;
	private readonly IExceptionHandler<TokenRenewService> _exceptionHandler;
	private readonly ILogger<TokenRenewService> _logger;
	private readonly ITokenApiService _tokenApiService;
	private readonly SemaphoreSlim _renewalSemaphore;

	public TokenRenewService(
		ITokenManager tokenManager, ITokenApiService tokenApiService,
		IExceptionHandler<TokenRenewService> exceptionHandler, ILogger<TokenRenewService> logger
	)
	{
		_tokenManager = tokenManager;
		_tokenApiService = tokenApiService;
		_exceptionHandler = exceptionHandler;
		_logger = logger;
		_renewalSemaphore = new SemaphoreSlim(1, 1);
	}

	public async Task<bool> TryRenewToken(CancellationToken token = default)
	{
		if (string.IsNullOrEmpty(_tokenManager.RefreshToken))
		{
			return false;
		}

		_logger.LogDebug("Trying to renew token");
		// The snapshot is taken before waiting so a change made by another caller can be detected
		// afterwards.
		var currentRefreshToken = _tokenManager.RefreshToken;

		await _renewalSemaphore.WaitAsync(token);

		try
		{
			if (string.IsNullOrEmpty(_tokenManager.RefreshToken))
			{
				_logger.LogDebug("Another thread tried to refresh token and failed.");
				return false;
			}

			// For example, callers A and B both read R1. A renews and stores R2. B then acquires
			// the semaphore, sees R2 differ from R1, and returns true without a network call.
			if (currentRefreshToken != _tokenManager.RefreshToken)
			{
				_logger.LogDebug("Another thread already refreshed the token, early return.");
				return true;
			}

			// When no device is bound, CurrentDeviceId is null and Renew falls back to a bootstrap
			// renewal.
			return await Renew(_tokenManager.CurrentDeviceId, token);
		}
		finally
		{
			_renewalSemaphore.Release();
		}
	}

	public async Task<bool> TryBindDevice(DeviceIdentifier deviceId, CancellationToken token = default)
	{
		// This check runs without the lock and is repeated after acquiring it, because another
		// caller may have bound the device in the meantime.
		if (_tokenManager.CurrentDeviceId == deviceId)
		{
			return true;
		}

		await _renewalSemaphore.WaitAsync(token);

		try
		{
			// Without a refresh token the device cannot be bound, so this returns false.
			if (string.IsNullOrEmpty(_tokenManager.RefreshToken))
			{
				return false;
			}

			if (_tokenManager.CurrentDeviceId == deviceId)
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

	private async Task<bool> Renew(DeviceIdentifier? deviceId, CancellationToken token)
	{
		try
		{
			if (deviceId is { } id)
			{
				var deviceBound = await _tokenApiService.RenewToken(_tokenManager.RefreshToken!, id, token);
				_tokenManager.SaveDeviceBoundToken(DeviceBoundToken.Create(deviceBound.AccessToken, id),
					deviceBound.RenewToken);
			}
			else
			{
				var bootstrap =
					await _tokenApiService.RenewBootstrapToken(_tokenManager.RefreshToken!, token);
				_tokenManager.SaveBootstrapToken(BootstrapToken.Create(bootstrap.AccessToken),
					bootstrap.RenewToken);
			}

			_logger.LogInformation("Token renewed successfully");
			return true;
		}
		catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
		{
			_exceptionHandler.HandleAsWarning(ex, "Token renew failed. Renew token is no longer valid, clearing tokens.");
			_tokenManager.DeleteTokens();
			return false;
		}
		catch (Exception ex)
		{
			_exceptionHandler.HandleAsWarning(ex, "Token renew failed");
			return false;
		}
	}
}
