/*
 * Reads the trash bin retention period from the current user details, returning 0 when the value
 * is missing or the call fails.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Api.Contracts;
using EvriLix.Api.Utility;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Api
{
	public class UserDetailsService : IUserDetailsService
	{
		private readonly IApiClient _apiClient;
		private readonly IMelranexLogger _logger;

		public UserDetailsService(IApiClient apiClient, IMelranexLogger logger)
		{
			_logger = logger;
			_apiClient = apiClient;
		}

		public async Task<int> GetTrashBinRetentionPeriod(CancellationToken token)
		{
			try
			{
				// Send the request
				var result = await _apiClient.GetCurrentUserDetails(token);

				// Process and return the response
				return result?.CloudProperties?.TrashRetentionPeriod ?? WarningLog();
			}
			catch (Exception ex)
			{
				// Any exception, including cancellation through token, is logged as an error and
				// swallowed.
				_logger.Error($"Error when fetching user details, exception: {ex}", ex);
				return default;
			}

			// Fallback for a null result or null CloudProperties; a stored 0 is returned as 0
			// without this warning.
			int WarningLog()
			{
				_logger.Warning("Could not fetch trash bin retention period from user details object");
				return default;
			}
		}
	}
}
