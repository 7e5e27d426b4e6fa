/*
 * Declares selection of the request handler for a given file operation request.
 */
using EvriLix.Shared.Data;

#nullable enable

namespace EvriLix.JobsModule;

internal interface IFileOperationRequestHandlerFactory
{
	IFileOperationRequestHandler ResolveRequestHandler(FileOperationRequest request);
}
