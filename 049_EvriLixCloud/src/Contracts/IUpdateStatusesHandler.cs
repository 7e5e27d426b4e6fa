/*
 * Runs a status update with untyped arguments returning a Result, and offers a handler whose
 * signature fits the SyncProgress event.
 */
using System.Threading.Tasks;
using EvriLix.Core.Functional;
using EvriLix.Cloud.EventArguments;

namespace EvriLix.Cloud.Contracts
{
    public interface IUpdateStatusesHandler
    {
        Task<Result> Run(params object[] parameters);
        void OnSyncProgressChanged(object sender, NLCloudProgressEventArgs e);
    }
}
