/*
 * Contract for posting a batch of user actions to the API, cancellable by token.
 */
using Newtonsoft.Json;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Api.Contracts.User;

namespace EvriLix.Api.Contracts
{
	public interface IUserActionsApiClient
	{
		Task SendUserAction(UserAction[] userActions, CancellationToken token);
	}
}
