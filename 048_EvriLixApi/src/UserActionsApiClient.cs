/*
 * Posts a batch of user actions to the user actions endpoint through the HttpClient obtained from
 * the token handler.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Api.Contracts;
using EvriLix.Api.Contracts.User;
using EvriLix.Api.DefaultValues;
using EvriLix.Api.Utility;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Api
{
	[AppScope(inheritanceLevel: Scope.Singleton)]
	public class UserActionsApiClient : IUserActionsApiClient
	{
		private readonly HttpClient _client;

		public UserActionsApiClient(ITokenHandler tokenHandler)
		{
			// The client is taken once at construction and reused for every call.
			_client = tokenHandler.GetClient();
		}

		public async Task SendUserAction(UserAction[] userActions, CancellationToken token)
		{
			var content = new HttpRequestDataContent(userActions).SerializeContent();
			using var response = await _client.PostAsync(ApiEndpoints.UserActions, content, token);
			// Throws HttpRequestException on a non-success status; the response is disposed either
			// way.
			response.EnsureSuccessStatusCode();
		}
	}
}
