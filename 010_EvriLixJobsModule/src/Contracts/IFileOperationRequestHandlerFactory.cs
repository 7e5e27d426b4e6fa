/*
 * Contract that picks the request handler to use for a given file operation request.
 */
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule.Contracts;

internal interface IFileOperationRequestHandlerFactory
{
    IFileOperationRequestHandler ResolveRequestHandler(FileOperationRequest request);
}
