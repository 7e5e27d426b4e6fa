/*
 * Handlers first report whether they apply to a request, then handle it with the whole batch.
 */
using EvriLix.JobsModule.Models;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule.Contracts
{
    public interface IAmendmentHandler
    {
        bool DoesHandle(FileOperationRequest request);
        Task<AmendmentResult> Handle(FileOperationRequest request, FileOperationRequest[] allRequests);
    }
}
