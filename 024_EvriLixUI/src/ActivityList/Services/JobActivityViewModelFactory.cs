/*
 * Builds the activity-list view model for a job by matching on the job's runtime type. It also
 * remembers, from each current-user notification, whether the user's storage plan can be upgraded.
 * That flag is copied into an upload view model only when the view model is created, so earlier
 * ones keep the value they got. Upload and download view models also get the dispatcher time
 * provider for their throttled progress streams.
 */
using MediatR;
using EvriLix.Shared.Contracts.Reactive;
using EvriLix.Shared.Data.Messages.Authentication;
using EvriLix.Shared.Data;
using EvriLix.UI.ActivityList.ViewModels.Jobs;
using EvriLix.UI.Contracts;

namespace EvriLix.UI.ActivityList.Services;

internal class JobActivityViewModelFactory : IJobActivityViewModelFactory, INotificationHandler<CurrentUserSetMessage?>
{
    private readonly ITimeProvidersSource _timeProvidersSource;
    /// <summary>
    /// False until the first CurrentUserSetMessage is handled.
    /// </summary>
    private bool _canStorageBeUpgraded;

    public JobActivityViewModelFactory(ITimeProvidersSource timeProvidersSource)
    {
        this._timeProvidersSource = timeProvidersSource;
    }

    /// <summary>
    /// RenameJobInfo splits on IsMove: false gives a rename view model and true a move one. A job
    /// type with no case throws NotImplementedException.
    /// </summary>
    public JobActivityViewModel Create(Shared.Data.Models.Jobs.Models.JobInfo jobInfo) => jobInfo switch
    {
        UploadJobInfo uploadJob => new UploadJobActivityViewModel(uploadJob, this._timeProvidersSource.Dispatcher, this._canStorageBeUpgraded),
        RenameJobInfo { IsMove: false } renameJob => new RenameJobActivityViewModel(renameJob),
        RenameJobInfo { IsMove: true } moveJob => new MoveJobActivityViewModel(moveJob),
        DeleteJobInfo deleteJob => new DeleteJobActivityViewModel(deleteJob),
        DownloadJobInfo downloadJob => new DownloadJobActivityViewModel(downloadJob, this._timeProvidersSource.Dispatcher),
        CreateLockerJobInfo createLockerJob => new CreateLockerJobActivityViewModel(createLockerJob),
        RenameLockerJobInfo renameLockerJob => new RenameLockerJobActivityViewModel(renameLockerJob),
        DeleteLockerJobInfo deleteLockerJob => new DeleteLockerJobActivityViewModel(deleteLockerJob),
        _ => throw new NotImplementedException($"Unknown job info type: {jobInfo.GetType()}")
    };

    public Task Handle(CurrentUserSetMessage? notification, CancellationToken cancellationToken)
    {
        this._canStorageBeUpgraded = notification!.NewUser.Subscription.CanBeUpgraded;
        return Task.CompletedTask;
    }
}
