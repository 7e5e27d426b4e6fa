/*
 * Backs the version bar: it shows the app version and, once a background update message arrives,
 * offers a button that finishes the update. Each of the three MediatR notification handlers sets
 * the description, the button label and a stored update action, then sets UpdateNeeded.
 * FinishUpdate, exposed as a relay command, pauses the jobs and waits for them to finish, then
 * runs the stored action; UpdateInProgress is cleared even if either step throws. The last message
 * received decides which action runs. OpenSupportTools shows the support tools window modally over
 * the main window.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using MediatR;

using Microsoft.Extensions.Logging;

using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;
using EvriLix.UI.Core;

namespace EvriLix.UI;

public partial class VersionSettingBarViewModel : 
    BaseViewModel,
    INotificationHandler<BackgroundUpdateFinishedMessage>,
    INotificationHandler<BackgroundUpdateAppShutdownRequestedMessage>,
    INotificationHandler<BackgroundUpdateSystemRebootRequestedMessage>
{
    [ObservableProperty]
    private bool _updateNeeded;

    [ObservableProperty]
    private bool _updateInProgress;

    [ObservableProperty]
    private string _appVersionString = string.Empty;

    [ObservableProperty]
    private string _updateDescription = string.Empty;

    [ObservableProperty]
    private string _updateButtonLabel = string.Empty;

    private readonly SystemRebootConfirmationDialogViewModel _confirmationDialogViewModel;
    private readonly IExceptionHandler<VersionSettingBarViewModel> _exceptionHandler;
    private readonly ILogger<VersionSettingBarViewModel> _logger;
    private readonly IInteractiveUpdateLauncher _updateLauncher;
    private readonly IJobManager _jobManager;
    private readonly IAppRestarter _appRestarter;
    private readonly SupportToolsViewModel _supportToolsViewModel;
    /// <summary>
    /// Null until a handler runs; each handler replaces it, so a later message overrides an earlier
    /// one.
    /// </summary>
    private Func<Task> _updateAction;

    public VersionSettingBarViewModel(
        SystemRebootConfirmationDialogViewModel confirmationDialogViewModel,
        IExceptionHandler<VersionSettingBarViewModel> exceptionHandler,
        ILogger<VersionSettingBarViewModel> logger,
        IInteractiveUpdateLauncher updateLauncher,
        IJobManager jobManager,
        IAppRestarter appRestarter,
        SupportToolsViewModel supportToolsViewModel)
    {
        _confirmationDialogViewModel = confirmationDialogViewModel;
        _exceptionHandler = exceptionHandler;
        _updateLauncher = updateLauncher;
        _jobManager = jobManager;
        _appRestarter = appRestarter;
        _supportToolsViewModel = supportToolsViewModel;
        _logger = logger;

        // CoreSettings.Version fills the first placeholder of the translated VersionLabel format.
        AppVersionString = string.Format(Resources.Translations.VersionLabel, CoreSettings.Version.ToString());
    }

    public void OpenSupportTools()
    {
        var window = new SupportToolsView
        {
            DataContext = _supportToolsViewModel,
            Owner = System.Windows.Application.Current.MainWindow,
        };
        // ShowDialog blocks until the support tools window closes, and Owner keeps it above the
        // main window.
        window.ShowDialog();
    }

    [RelayCommand]
    private async Task FinishUpdate()
    {
        // Guards against the button being used before any update message has set an action.
        if (_updateAction is null)
        {
            _logger.LogWarning(
                "Update action is not set, early returning from FinishUpdate");
            return;
        }

        // Set first so the view can show progress while the jobs drain; the finally resets it even
        // if pausing or the action throws.
        UpdateInProgress = true;
        try
        {
            // Jobs are paused and awaited before the action runs; the shutdown and reboot actions
            // resume them afterwards, but the restart action does not.
            await _jobManager.PauseAndWaitForJobsToFinish();
            await _updateAction();
        }
        finally
        {
            UpdateInProgress = false;
        }
    }

    public Task Handle(BackgroundUpdateFinishedMessage notification, CancellationToken cancellationToken)
    {
        UpdateDescription = Resources.Translations.UpdateRestartAppDescription;
        UpdateButtonLabel = Resources.Translations.UpdateAndRestartAppLabel;

        // Requests an app restart with the PostForcedUpdate argument; jobs are not resumed here.
        _updateAction = () =>
        {
            _appRestarter.RequestRestart(["PostForcedUpdate"]);
            return Task.CompletedTask;
        };

        // Set last, after the description, label and action are ready.
        UpdateNeeded = true;
        return Task.CompletedTask;
    }

    public Task Handle(BackgroundUpdateAppShutdownRequestedMessage notification, CancellationToken cancellationToken)
    {
        UpdateDescription = Resources.Translations.UpdateAppShutdownDescription;
        UpdateButtonLabel = Resources.Translations.UpdateNowLabel;

        // A failure to launch the installer is reported as a warning and not rethrown, so
        // FinishUpdate still finishes normally; then, as when the installer is declined or
        // cancelled, the app keeps running, so its jobs are resumed.
        _updateAction = () =>
        {
            try
            {
                _updateLauncher.LaunchInstaller();
            }
            catch (Exception ex)
            {
                _exceptionHandler.HandleAsWarning(ex, "Failed launching interactive update.");
            }

            return _jobManager.Resume();
        };

        UpdateNeeded = true;
        return Task.CompletedTask;
    }

    public Task Handle(BackgroundUpdateSystemRebootRequestedMessage notification, CancellationToken cancellationToken)
    {
        UpdateDescription = Resources.Translations.UpdateRebootSystemDescription;
        UpdateButtonLabel = Resources.Translations.UpdateAndRestartDeviceLabel;

        // This only opens the confirmation dialog; whether the device reboots is decided inside
        // that dialog. Once it is closed without a reboot, the jobs are resumed.
        _updateAction = () =>
        {
            // Each reboot prompt reuses the one confirmation view model that was injected at
            // construction.
            var view = new SystemRebootConfirmationDialogView { DataContext = _confirmationDialogViewModel };
            view.ShowDialog();
            return _jobManager.Resume();
        };

        UpdateNeeded = true;
        return Task.CompletedTask;
    }
}
