/*
 * Contract for reading the user's trash bin retention period from the API.
 */
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Api.Contracts
{
	public interface IUserDetailsService
	{
		Task<int> GetTrashBinRetentionPeriod(CancellationToken token);
	}
}
