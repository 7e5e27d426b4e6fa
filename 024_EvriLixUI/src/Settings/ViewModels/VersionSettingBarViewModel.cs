/*
 * Backs the version bar in settings. It shows the app version, and when a background-update
 * notification arrives through MediatR it sets the prompt text, the button label and a deferred
 * action, then reveals the update UI through UpdateNeeded. The generated FinishUpdateCommand later
 * pauses background jobs, waits for them, and runs whichever action the latest notification
 * stored. Each handler replaces the previous action, so only the last message received decides
 * what the button does. A support-tools dialog can also be opened from here.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using EvriLix.Resources.LanguageTranslations;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.JobsModule;
using EvriLix.Shared.Contracts.Updater;
using EvriLix.Shared.Core.ApplicationSettings;
using EvriLix.Shared.Data;
using EvriLix.UI.Core;
using EvriLix.UI.ForcedUpdate.ViewModels;
using EvriLix.UI.ForcedUpdate.Views;
using EvriLix.UI.Settings.Views;

namespace EvriLix.UI.Settings.ViewModels;

public partial class VersionSettingBarViewModel :
    BaseViewModel,
    INotificationHandler<BackgroundUpdateFinishedMessage>,
    INotificationHandler<BackgroundUpdateAppShutdownRequestedMessage>,
    INotificationHandler<BackgroundUpdateSystemRebootRequestedMessage>
{
    private readonly SystemRebootConfirmationDialogViewModel _confirmationDialogViewModel;
    private readonly IExceptionHandler<VersionSettingBarViewModel> _exceptionHandler;
    private readonly ILogger<VersionSettingBarViewModel> _logger;
    private readonly IInteractiveUpdateLauncher _updateLauncher;
    private readonly IJobManager _jobManager;
    private readonly IAppRestarter _appRestarter;
    private readonly SupportToolsViewModel _supportToolsViewModel;
    /// <summary>
    /// Null until one of the Handle methods runs; FinishUpdate checks for that before using it.
    /// </summary>
    private Func<Task> _updateAction;

    [ObservableProperty]
    private string _appVersionString = string.Empty;

    [ObservableProperty]
    private string _updateDescription = string.Empty;

    [ObservableProperty]
    private string _updateButtonLabel = string.Empty;

    [ObservableProperty]
    private bool _updateNeeded;

    [ObservableProperty]
    private bool _updateInProgress;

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

        // Formatted once at construction from CoreSettings.Version.
        AppVersionString = string.Format(
            Translations.VersionLabel, CoreSettings.Version.ToString());
    }

    /// <summary>
    /// Opens the support tools window modally over the main window; the same injected view model
    /// instance is reused each time it opens.
    /// </summary>
    public void OpenSupportTools()
    {
        var supportToolsView = new SupportToolsView
        {
            DataContext = _supportToolsViewModel,
            Owner = Application.Current.MainWindow
        };
        supportToolsView.ShowDialog();
    }

    [RelayCommand]
    private async Task FinishUpdate()
    {
        // Guards against the command running before any update notification has arrived; in that
        // case only a warning is logged.
        if (_updateAction is null)
        {
            _logger.LogWarning("Update action is not set, early returning from FinishUpdate");
            return;
        }

        // Set before pausing jobs and cleared in finally, so the flag resets even if pausing or
        // the action throws; the exception still propagates to the caller.
        UpdateInProgress = true;
        try
        {
            // Jobs must be idle before the installer, restart or reboot dialog runs; the installer
            // and reboot actions resume them afterwards.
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
        UpdateDescription = Translations.UpdateRestartAppDescription;
        UpdateButtonLabel = Translations.UpdateAndRestartAppLabel;
        // Requests an app restart tagged PostForcedUpdate; unlike the other two actions, this one
        // does not resume the paused jobs.
        _updateAction = () =>
        {
            _appRestarter.RequestRestart("PostForcedUpdate");
            return Task.CompletedTask;
        };
        // Set last, after the action is stored, so the action is already in place when the update
        // UI is shown.
        UpdateNeeded = true;

        // Returns a completed task because the handler only updates state and does no asynchronous
        // work.
        return Task.CompletedTask;
    }

    public Task Handle(BackgroundUpdateAppShutdownRequestedMessage notification, CancellationToken cancellationToken)
    {
        UpdateDescription = Translations.UpdateAppShutdownDescription;
        UpdateButtonLabel = Translations.UpdateNowLabel;
        _updateAction = () =>
        {
            try
            {
                // Launch failures are reported as a warning instead of propagating; then, as when
                // the installer is declined or cancelled, the app keeps running, so its jobs are
                // resumed.
                _updateLauncher.LaunchInstaller();
            }
            catch (Exception ex)
            {
                _exceptionHandler.HandleAsWarning(ex, "Failed launching interactive update.");
            }
            // Returns the resume task, so FinishUpdate awaits it before clearing UpdateInProgress.
            return _jobManager.Resume();
        };
        UpdateNeeded = true;

        return Task.CompletedTask;
    }

    /// <summary>
    /// As with the other handlers, nothing runs now; the reboot confirmation waits until the user
    /// presses the button.
    /// </summary>
    public Task Handle(BackgroundUpdateSystemRebootRequestedMessage notification, CancellationToken cancellationToken)
    {
        UpdateDescription = Translations.UpdateRebootSystemDescription;
        UpdateButtonLabel = Translations.UpdateAndRestartDeviceLabel;
        _updateAction = () =>
        {
            var confirmationView = new SystemRebootConfirmationDialogView
            {
                DataContext = _confirmationDialogViewModel
            };
            // Modal; the dialog's own view model decides whether to reboot. Once it is closed
            // without a reboot, the jobs are resumed.
            confirmationView.ShowDialog();
            return _jobManager.Resume();
        };
        UpdateNeeded = true;

        return Task.CompletedTask;
    }
}
