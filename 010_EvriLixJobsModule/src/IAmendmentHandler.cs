/*
 * Declares a pair of members: a test of whether a request applies, and an async step that takes
 * that request plus the whole batch and yields an AmendmentResult.
 */
using EvriLix.Shared.Data;

#nullable enable

namespace EvriLix.JobsModule;

public interface IAmendmentHandler
{
	bool DoesHandle(FileOperationRequest request);
	Task<AmendmentResult> Handle(FileOperationRequest request, FileOperationRequest[] allRequests);
}
