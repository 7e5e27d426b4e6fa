using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Shared.Contracts
{
    /// <summary>
    /// Handles what the application should do when specific failures occur.
    /// </summary>
    public interface IFailureManager
    {
        /// <summary>
        /// Retries the operation that failed most recently.
        /// </summary>
        Task RetryLastFailed(CancellationToken cancellationToken);
    }
}
