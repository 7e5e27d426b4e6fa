/*
 * Builds the view model for one job from its JobInfo, choosing the view model class by the job's
 * runtime type. It also handles CurrentUserSetMessage notifications through MediatR, recording
 * whether the current user's subscription can be upgraded. Create passes that flag into each
 * upload view model, so every upload row gets the value held at the moment Create ran.
 */
using MediatR;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.UI;

internal class JobActivityViewModelFactory : IJobActivityViewModelFactory,
    INotificationHandler<CurrentUserSetMessage>
{
    private readonly ITimeProvidersSource _timeProvidersSource;
    private readonly IProcessStartService _processStartService;
    /// <summary>
    /// This is false until the first CurrentUserSetMessage is handled, so upload view models
    /// created before then receive false.
    /// </summary>
    private bool _canStorageBeUpgraded;

    public JobActivityViewModelFactory(
        ITimeProvidersSource timeProvidersSource,
        IProcessStartService processStartService)
    {
        _timeProvidersSource = timeProvidersSource;
        _processStartService = processStartService;
    }

    public JobActivityViewModel Create(JobInfo jobInfo)
    {
        // RenameJobInfo is split on IsMove, so a move and a plain rename share one job type but
        // get different view models. Any type not listed throws NotImplementedException.
        return jobInfo switch
        {
            UploadJobInfo uploadJobInfo => new UploadJobActivityViewModel(uploadJobInfo, _timeProvidersSource.Dispatcher, _canStorageBeUpgraded, _processStartService),
            RenameJobInfo { IsMove: false } renameJobInfo => new RenameJobActivityViewModel(renameJobInfo),
            RenameJobInfo { IsMove: true } renameJobInfo => new MoveJobActivityViewModel(renameJobInfo),
            DeleteJobInfo deleteJobInfo => new DeleteJobActivityViewModel(deleteJobInfo),
            DownloadJobInfo downloadJobInfo => new DownloadJobActivityViewModel(downloadJobInfo, _timeProvidersSource.Dispatcher),
            CreateLockerJobInfo createLockerJobInfo => new CreateLockerJobActivityViewModel(createLockerJobInfo),
            RenameLockerJobInfo renameLockerJobInfo => new RenameLockerJobActivityViewModel(renameLockerJobInfo),
            DeleteLockerJobInfo deleteLockerJobInfo => new DeleteLockerJobActivityViewModel(deleteLockerJobInfo),
            _ => throw new NotImplementedException($"Unknown job info type: {jobInfo.GetType()}")
        };
    }

    public Task Handle(CurrentUserSetMessage notification, CancellationToken cancellationToken)
    {
        // A later message overwrites the flag but leaves existing view models unchanged, because
        // each one received its own copy of the bool.
        _canStorageBeUpgraded = notification.NewUser.Subscription.CanBeUpgraded;

        return Task.CompletedTask;
    }
}
