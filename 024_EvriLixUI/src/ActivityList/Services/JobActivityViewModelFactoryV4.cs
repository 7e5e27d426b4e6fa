/*
 * Builds activity-list view models from job records. Create picks a V4 view model by the job's
 * runtime type. Handle runs when a CurrentUserSetMessage is published and caches whether the new
 * user's subscription can be upgraded. Upload and update view models receive that cached value, so
 * they reflect the last message handled, or false before any message arrives.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Shared.Data.Messages.Authentication;
using EvriLix.Shared.Data;
using EvriLix.UI.ActivityList.ViewModels.Jobs;
using EvriLix.UI.ActivityList.ViewModels.V4;
using EvriLix.UI.Contracts;

namespace EvriLix.UI.ActivityList.Services;

internal class JobActivityViewModelFactoryV4 : IJobActivityViewModelFactory, INotificationHandler<CurrentUserSetMessage>
{
    private bool _canStorageBeUpgraded;

    public JobActivityViewModel Create(JobInfo jobInfo) => jobInfo switch
    {
        UploadJobInfo uploadJobInfo => new UploadJobActivityViewModelV4(uploadJobInfo, _canStorageBeUpgraded),
        UpdateJobInfo updateJobinfo => new UpdateJobActivityViewModelV4(updateJobinfo, _canStorageBeUpgraded),
        DeleteJobInfo deleteJobInfo => new DeleteJobActivityViewModelV4(deleteJobInfo),
        DownloadJobInfo downloadJobInfo => new DownloadJobActivityViewModelV4(downloadJobInfo),
        _ => throw new NotImplementedException($"Unknown job info type: {jobInfo.GetType()}"),
    };

    public Task Handle(CurrentUserSetMessage notification, CancellationToken cancellationToken)
    {
        _canStorageBeUpgraded = notification.NewUser.Subscription.CanBeUpgraded;
        return Task.CompletedTask;
    }
}
