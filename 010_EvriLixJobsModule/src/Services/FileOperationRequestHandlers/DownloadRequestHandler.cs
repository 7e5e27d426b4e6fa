/*
 * Turns a download request into a download job by passing its file id, locker id, file system path
 * and the request itself to the job factory. Any exception is reported through the exception
 * handler as an error, and the method then returns null instead of throwing, so callers must treat
 * null as "no job".
 */
using EvriLix.JobsModule.Contracts;
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule.Services.FileOperationRequestHandlers;

internal class DownloadRequestHandler : IDownloadRequestHandler
{
    private readonly IExceptionHandler<DownloadRequestHandler> _exceptionHandler;
    private readonly IJobFactory _jobFactory;

    public DownloadRequestHandler(
        IExceptionHandler<DownloadRequestHandler> exceptionHandler,
        IJobFactory jobFactory)
    {
        _jobFactory = jobFactory;
        _exceptionHandler = exceptionHandler;
    }

    public DownloadJob? CreateJob(FileDownloadOperationRequest request)
    {
        try
        {
            var job = _jobFactory.CreateDownloadJob(
                request.FileId,
                request.LockerId,
                request.FileSystemPath,
                request);

            return job;
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsError(e, "Failed to create a download job");

            return null;
        }
    }
}
