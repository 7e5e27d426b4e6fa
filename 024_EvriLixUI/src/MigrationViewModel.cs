/*
 * Drives a migration screen from two streams of the migration service: the current step and a
 * progress value. Both are marshalled to the dispatcher and written into observable properties.
 * Each step change re-runs ApplyStep, which picks the normal or the error set of texts and button
 * visibilities from two static lookup tables. Commands start the relaunch or a retry through the
 * migration service, or open the logs folder or the help page through the process start service.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EvriLix.Resources;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.UI.Core;
using R3;

namespace EvriLix.UI;

public partial class MigrationViewModel : BaseViewModel
{
    /// <summary>
    /// Opened by GetHelp through the process start service.
    /// </summary>
    private const string HelpRequestUrl = "https://support.example/hc/en-us/requests/new";

    private readonly IMigrationService _migrationService;
    private readonly IProcessStartService _processStartService;

    /// <summary>
    /// Title through IsSecondaryActionVisible hold the normal-state view; ApplyStep writes them
    /// only for steps that are not errors.
    /// </summary>
    [ObservableProperty]
    private string _title = string.Empty;

    [ObservableProperty]
    private string _description = string.Empty;

    [ObservableProperty]
    private string _primaryActionText = string.Empty;

    [ObservableProperty]
    private string _secondaryActionText = string.Empty;

    [ObservableProperty]
    private bool _isPrimaryActionVisible;

    [ObservableProperty]
    private bool _isSecondaryActionVisible;

    [ObservableProperty]
    private bool _isErrorState;

    /// <summary>
    /// Expected in the range 0 to 1; OnProgressChanged derives ProgressPercentText from it.
    /// </summary>
    [ObservableProperty]
    private double _progress;

    [ObservableProperty]
    private string _progressPercentText = "0%";

    [ObservableProperty]
    private bool _isProgressVisible;

    /// <summary>
    /// Error-state counterparts, written only for RemoteError and LocalError; while an error shows,
    /// the normal-state fields keep their last values.
    /// </summary>
    [ObservableProperty]
    private string _errorTitle = string.Empty;

    [ObservableProperty]
    private string _errorDescription = string.Empty;

    [ObservableProperty]
    private string _errorPrimaryActionText = string.Empty;

    [ObservableProperty]
    private string _errorSecondaryActionText = string.Empty;

    [ObservableProperty]
    private bool _isErrorSecondaryActionVisible;

    /// <summary>
    /// Setting a different value runs OnCurrentStepChanged, which re-applies the whole screen
    /// state.
    /// </summary>
    [ObservableProperty]
    private MigrationStep _currentStep;

    public MigrationViewModel(
        IMigrationService migrationService,
        IProcessStartService processStartService,
        ITimeProvidersSource timeProvidersSource)
    {
        _migrationService = migrationService;
        _processStartService = processStartService;

        // ObserveOn moves each emitted value onto the dispatcher before it is assigned, so change
        // notifications and ApplyStep run on that thread.
        _migrationService.Step
            .ObserveOn(timeProvidersSource.Dispatcher)
            .Subscribe(step => CurrentStep = step);

        _migrationService.Progress
            .ObserveOn(timeProvidersSource.Dispatcher)
            .Subscribe(value => Progress = value);

        // The generated setter skips equal values and does not call the change hook, so the
        // initial default step would otherwise leave every text empty.
        ApplyStep(CurrentStep);
    }

    [RelayCommand]
    private Task PrimaryAction(CancellationToken ct)
    {
        // The button for this command is visible only on the Completed step, where its text is the
        // relaunch label.
        return _migrationService.CompleteMigrationAndRestart(ct);
    }

    [RelayCommand]
    private Task SecondaryAction()
    {
        _processStartService.StartProcess(AppConstants.LOGS_DIRECTORY_PATH);
        return Task.CompletedTask;
    }

    [RelayCommand]
    private async Task ErrorPrimaryAction(CancellationToken ct)
    {
        try
        {
            // Any exception from the retry is caught and discarded, so the command's task always
            // completes without faulting.
            await _migrationService.StartMigration(ct);
        }
        catch (Exception)
        {
        }
    }

    [RelayCommand]
    private Task ErrorSecondaryAction()
    {
        _processStartService.StartProcess(AppConstants.LOGS_DIRECTORY_PATH);
        return Task.CompletedTask;
    }

    [RelayCommand]
    private void GetHelp()
    {
        // Hands the help page address to the process start service.
        _processStartService.StartProcess(HelpRequestUrl);
    }

    partial void OnProgressChanged(double value)
    {
        // The value is clamped before scaling, so 1.3 shows "100%" and -0.2 shows "0%". For 0.456,
        // scaling gives 45.6, which rounds to 46 and shows "46%". Math.Round rounds halves to
        // even, so 0.125 shows "12%".
        ProgressPercentText = $"{Math.Round(Math.Clamp(value, 0, 1) * 100)}%";
    }

    partial void OnCurrentStepChanged(MigrationStep value)
    {
        ApplyStep(value);
    }

    private void ApplyStep(MigrationStep step)
    {
        // Only these two steps count as errors; every other step goes through GetState.
        IsErrorState = step is MigrationStep.RemoteError or MigrationStep.LocalError;

        if (IsErrorState)
        {
            var errorState = GetErrorState(step);
            ErrorTitle = errorState.Title;
            ErrorDescription = errorState.Description;
            ErrorPrimaryActionText = errorState.PrimaryActionText;
            ErrorSecondaryActionText = errorState.SecondaryActionText;
            IsErrorSecondaryActionVisible = errorState.IsSecondaryActionVisible;
            // Returning here leaves the normal-state fields, progress visibility and progress
            // untouched.
            return;
        }

        var state = GetState(step);

        Title = state.Title;
        Description = state.Description;
        PrimaryActionText = state.PrimaryActionText;
        SecondaryActionText = state.SecondaryActionText;
        IsPrimaryActionVisible = state.IsPrimaryActionVisible;
        IsSecondaryActionVisible = state.IsSecondaryActionVisible;
        IsProgressVisible = step is not MigrationStep.RemoteError;

        // A progress stream that stopped short still shows a full bar once the step is Completed.
        // Setting Progress also runs OnProgressChanged, so the text becomes "100%".
        if (step == MigrationStep.Completed && Progress < 1)
        {
            Progress = 1;
        }
    }

    /// <summary>
    /// Remote and Local show only the logs button, and Completed shows only the relaunch button.
    /// Any other step falls back to the remote texts with both buttons hidden.
    /// </summary>
    private static MigrationUiState GetState(MigrationStep step) => step switch
    {
        MigrationStep.Remote => new(
            Translations.MigrationRemoteTitle,
            Translations.MigrationRemoteDescription,
            string.Empty,
            Translations.MigrationAccessLogsButton,
            false,
            true),
        MigrationStep.Local => new(
            Translations.MigrationLocalTitle,
            Translations.MigrationLocalDescription,
            string.Empty,
            Translations.MigrationAccessLogsButton,
            false,
            true),
        MigrationStep.Completed => new(
            Translations.MigrationCompletedTitle,
            Translations.MigrationCompletedDescription,
            Translations.MigrationRelaunchButton,
            string.Empty,
            true,
            false),
        _ => new(Translations.MigrationRemoteTitle,
            Translations.MigrationRemoteDescription,
            string.Empty,
            string.Empty,
            false,
            false),
    };

    /// <summary>
    /// Called only for the two error steps, so the fallback arm is a copy of the RemoteError entry.
    /// </summary>
    private static MigrationErrorState GetErrorState(MigrationStep step) => step switch
    {
        MigrationStep.RemoteError => new(
            Translations.MigrationErrorTitle,
            Translations.MigrationErrorDescription,
            Translations.MigrationTryAgainButton,
            Translations.MigrationAccessLogsButton,
            true),
        MigrationStep.LocalError => new(
            Translations.MigrationLocalErrorTitle,
            Translations.MigrationLocalErrorDescription,
            Translations.MigrationTryAgainButton,
            Translations.MigrationAccessLogsButton,
            true),
        _ => new(
            Translations.MigrationErrorTitle,
            Translations.MigrationErrorDescription,
            Translations.MigrationTryAgainButton,
            Translations.MigrationAccessLogsButton,
            true),
    };

    /// <summary>
    /// GetState builds these positionally, so the order of the arguments must match the order of
    /// these members.
    /// </summary>
    private readonly record struct MigrationUiState(
        string Title,
        string Description,
        string PrimaryActionText,
        string SecondaryActionText,
        bool IsPrimaryActionVisible,
        bool IsSecondaryActionVisible);

    private readonly record struct MigrationErrorState(
        string Title,
        string Description,
        string PrimaryActionText,
        string SecondaryActionText,
        bool IsSecondaryActionVisible);
}
