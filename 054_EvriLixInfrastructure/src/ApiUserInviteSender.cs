/*
 * Forwards a batch of invite emails and a share file name to the API client. Any failure becomes a
 * LockerCoreException, so callers handle one exception type while the inner exception keeps the
 * original error.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Api;
using EvriLix.Api.Contracts;
using EvriLix.Core.Exception;
using EvriLix.Core.Extensions;
using EvriLix.Core.Sharing;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Infrastructure {
	/// <summary>
	/// Sends user invites using the API
	/// </summary>
	[AppScope(SystemBase.Utils.Scope.SingleInstance, true, AppUsing.Main)]
	public class ApiUserInviteSender : IApiUserInviteSender {
		private readonly IApiClient _apiClient;

		public ApiUserInviteSender(IApiClient apiClient) {
			_apiClient = apiClient;
		}

		public async Task SendInvites(IEnumerable<string> emails, string shareFileName, CancellationToken cancellationToken) {
			try {
				await _apiClient.SendUserInvites(emails, shareFileName, cancellationToken);
			}
			catch (Exception e) {
				// The catch takes every exception, so a cancelled call is also wrapped here.
				throw new LockerCoreException("Failed to send user invites", e);
			}
		}
	}
}
