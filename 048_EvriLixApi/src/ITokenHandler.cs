/*
 * Contract for a token holder that stores auth and renewal tokens, checks authentication, supplies
 * an HttpClient and reports renewal outcomes by event.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using EvriLix.Api.HttpHandlers;

namespace EvriLix.Api
{
	public interface ITokenHandler
	{
		event EventHandler TokenRenewFailed;
		event EventHandler<AuthenticationTokenRenewedEventArgs> AuthenticationTokenRenewed;

		Task<bool> VerifyUserAuthenticated();
		void UpdateTokens(string authToken, string renewalToken);
		HttpClient GetClient();
	}
}
