/*
 * Builds a download job from a download request by passing its file id, locker id, local path and
 * the request itself to the job factory.
 */
using System;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule;

internal class DownloadRequestHandler : IDownloadRequestHandler
{
    private readonly IExceptionHandler<DownloadRequestHandler> _exceptionHandler;
    private readonly IJobFactory _jobFactory;

    public DownloadRequestHandler(IExceptionHandler<DownloadRequestHandler> exceptionHandler, IJobFactory jobFactory)
    {
        _jobFactory = jobFactory;
        _exceptionHandler = exceptionHandler;
    }

    /// <summary>
    /// Callers must handle null: a factory failure is reported through the exception handler with
    /// the message below and turned into a null return instead of an exception.
    /// </summary>
    public DownloadJob CreateJob(FileDownloadOperationRequest request)
    {
        try
        {
            return _jobFactory.CreateDownloadJob(
                request.FileId,
                request.LockerId,
                request.FileSystemPath,
                request);
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsError(e, "Failed to create a download job", true);
            return null;
        }
    }
}
