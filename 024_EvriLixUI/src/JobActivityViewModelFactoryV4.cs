/*
 * Builds job view models of the V4 family from a JobInfo, choosing the class by its runtime type.
 * It tracks, through MediatR's CurrentUserSetMessage, whether the user's subscription can be
 * upgraded. Upload and update view models receive that flag as it stands when Create runs,
 * together with the process start service.
 */
using MediatR;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.UI;

internal class JobActivityViewModelFactoryV4 : IJobActivityViewModelFactory,
    INotificationHandler<CurrentUserSetMessage>
{
    private readonly IProcessStartService _processStartService;
    private bool _canStorageBeUpgraded;

    public JobActivityViewModelFactoryV4(IProcessStartService processStartService)
    {
        _processStartService = processStartService;
    }

    public JobActivityViewModel Create(JobInfo jobInfo)
    {
        // Only upload, update, delete and download jobs are handled here. Rename, move and locker
        // jobs, and any other type, throw NotImplementedException.
        return jobInfo switch
        {
            UploadJobInfo uploadJobInfo => new UploadJobActivityViewModelV4(uploadJobInfo, _canStorageBeUpgraded, _processStartService),
            UpdateJobInfo updateJobInfo => new UpdateJobActivityViewModelV4(updateJobInfo, _canStorageBeUpgraded, _processStartService),
            DeleteJobInfo deleteJobInfo => new DeleteJobActivityViewModelV4(deleteJobInfo),
            DownloadJobInfo downloadJobInfo => new DownloadJobActivityViewModelV4(downloadJobInfo),
            _ => throw new NotImplementedException($"Unknown job info type: {jobInfo.GetType()}")
        };
    }

    public Task Handle(CurrentUserSetMessage notification, CancellationToken cancellationToken)
    {
        _canStorageBeUpgraded = notification.NewUser.Subscription.CanBeUpgraded;

        return Task.CompletedTask;
    }
}
