/*
 * Turns the step and progress streams from the migration service into bindable screen text, button
 * labels and visibility flags for a migration screen. Each step change goes through ApplyStep,
 * which fills either the normal property set or the separate error property set, using two static
 * step-to-state tables. Progress values are turned into a percentage string as they arrive.
 * Buttons either call back into the migration service (finish and restart, or retry) or open the
 * logs folder or a help page through the process-start service.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EvriLix.Resources.LanguageTranslations;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.Migration;
using EvriLix.Shared.Contracts.Reactive;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Enums;
using EvriLix.UI.Core;
using R3;

namespace EvriLix.UI.Migration.ViewModels;

public partial class MigrationViewModel : BaseViewModel
{
    /// <summary>
    /// Supplies the Step and Progress streams and performs the migration work that the primary and
    /// retry buttons request.
    /// </summary>
    private readonly IMigrationService _migrationService;

    /// <summary>
    /// Opens the logs directory and the help page on the user's behalf.
    /// </summary>
    private readonly IProcessStartService _processStartService;

    [ObservableProperty]
    [SuppressMessage("Style", "IDE0044:Add readonly modifier", Justification = "ObservableProperty attribute")]
    private bool _isPrimaryActionVisible;

    [ObservableProperty]
    [SuppressMessage("Style", "IDE0044:Add readonly modifier", Justification = "ObservableProperty attribute")]
    private bool _isSecondaryActionVisible;

    [ObservableProperty]
    [SuppressMessage("Style", "IDE0044:Add readonly modifier", Justification = "ObservableProperty attribute")]
    private bool _isErrorState;

    /// <summary>
    /// Expected as a fraction; every change recomputes ProgressPercentText through
    /// OnProgressChanged.
    /// </summary>
    [ObservableProperty]
    private double _progress;

    [ObservableProperty]
    [SuppressMessage("Style", "IDE0044:Add readonly modifier", Justification = "ObservableProperty attribute")]
    private bool _isProgressVisible;

    [ObservableProperty]
    [SuppressMessage("Style", "IDE0044:Add readonly modifier", Justification = "ObservableProperty attribute")]
    private bool _isErrorSecondaryActionVisible;

    /// <summary>
    /// Setting this to a different value runs ApplyStep through OnCurrentStepChanged.
    /// </summary>
    [ObservableProperty]
    private MigrationStep _currentStep;

    [ObservableProperty]
    private string _title = string.Empty;

    [ObservableProperty]
    private string _description = string.Empty;

    [ObservableProperty]
    private string _primaryActionText = string.Empty;

    [ObservableProperty]
    private string _secondaryActionText = string.Empty;

    [ObservableProperty]
    private string _progressPercentText = "0%";

    [ObservableProperty]
    private string _errorTitle = string.Empty;

    [ObservableProperty]
    private string _errorDescription = string.Empty;

    [ObservableProperty]
    private string _errorPrimaryActionText = string.Empty;

    [ObservableProperty]
    private string _errorSecondaryActionText = string.Empty;

    public MigrationViewModel(IMigrationService migrationService, IProcessStartService processStartService, ITimeProvidersSource timeProvidersSource)
    {
        _migrationService = migrationService;
        _processStartService = processStartService;

        // ObserveOn moves each emission to the dispatcher, so the bound properties change on the
        // UI thread.
        _migrationService.Step
            .ObserveOn(timeProvidersSource.Dispatcher)
            .Subscribe(step => CurrentStep = step);

        _migrationService.Progress
            .ObserveOn(timeProvidersSource.Dispatcher)
            .Subscribe(value => Progress = value);

        // The toolkit raises OnCurrentStepChanged only when the value actually changes, so the
        // initial default step would never be applied without this explicit call.
        ApplyStep(CurrentStep);
    }

    /// <summary>
    /// The value is clamped to 0..1, scaled and rounded with Math.Round's default to-even rule:
    /// 0.456 gives "46%", 1.3 gives "100%", and 0.125 gives 12.5, which rounds to "12%".
    /// </summary>
    partial void OnProgressChanged(double value) => ProgressPercentText = $"{Math.Round(Math.Clamp(value, 0, 1) * 100)}%";

    partial void OnCurrentStepChanged(MigrationStep value) => ApplyStep(value);

    [RelayCommand]
    private Task PrimaryAction(CancellationToken ct) => _migrationService.CompleteMigrationAndRestart(ct);

    [RelayCommand]
    private Task SecondaryAction()
    {
        // The secondary button on the in-progress steps opens the logs directory.
        _processStartService.StartProcess(AppConstants.LOGS_DIRECTORY_PATH);
        return Task.CompletedTask;
    }

    [RelayCommand]
    private async Task ErrorPrimaryAction(CancellationToken ct)
    {
        try
        {
            // Any exception from the retry is caught and discarded here, so the screen changes
            // only through later Step emissions.
            await _migrationService.StartMigration(ct);
        }
        catch
        {
        }
    }

    [RelayCommand]
    private Task ErrorSecondaryAction()
    {
        // Same target as SecondaryAction, bound to the error view's secondary button.
        _processStartService.StartProcess(AppConstants.LOGS_DIRECTORY_PATH);
        return Task.CompletedTask;
    }

    [RelayCommand]
    private void GetHelp()
    {
        // Opens the support request page through the same process-start service.
        _processStartService.StartProcess("https://support.helpdesk.example/hc/en-us/requests/new");
    }

    private void ApplyStep(MigrationStep step)
    {
        // Only these two failure steps count as errors; every other step, unknown ones included,
        // takes the normal branch.
        IsErrorState = step is MigrationStep.SubscriptionMigrationFailed or MigrationStep.LocalSubscriptionsMigrationFailed;

        if (IsErrorState)
        {
            // Only the error properties are written here, so the normal Title, Description and
            // button values keep whatever the last non-error step set.
            var errorState = GetErrorState(step);
            ErrorTitle = errorState.Title;
            ErrorDescription = errorState.Description;
            ErrorPrimaryActionText = errorState.PrimaryActionText;
            ErrorSecondaryActionText = errorState.SecondaryActionText;
            IsErrorSecondaryActionVisible = errorState.IsSecondaryActionVisible;
            return;
        }

        var state = GetState(step);
        Title = state.Title;
        Description = state.Description;
        PrimaryActionText = state.PrimaryActionText;
        SecondaryActionText = state.SecondaryActionText;
        IsPrimaryActionVisible = state.IsPrimaryActionVisible;
        IsSecondaryActionVisible = state.IsSecondaryActionVisible;
        // In this branch the step is never SubscriptionMigrationFailed, so the progress bar is
        // shown for every non-error step.
        IsProgressVisible = step is not MigrationStep.SubscriptionMigrationFailed;

        // Forces the bar to full on completion even if the last reported progress was lower;
        // setting Progress also updates the text to "100%".
        if (step == MigrationStep.SubscriptionMigrationCompleted && Progress < 1)
        {
            Progress = 1;
        }
    }

    /// <summary>
    /// The two migrating steps show no primary button and offer only the logs button; unlisted
    /// steps fall back to the remote-migration text with both buttons hidden.
    /// </summary>
    private static MigrationUiState GetState(MigrationStep step) => step switch
    {
        MigrationStep.MigrateSubscription => new(
            Translations.MigrationRemoteTitle,
            Translations.MigrationRemoteDescription,
            string.Empty,
            Translations.MigrationAccessLogsButton,
            false,
            true),
        MigrationStep.MigrateLocalSubscriptions => new(
            Translations.MigrationLocalTitle,
            Translations.MigrationLocalDescription,
            string.Empty,
            Translations.MigrationAccessLogsButton,
            false,
            true),
        MigrationStep.SubscriptionMigrationCompleted => new(
            Translations.MigrationCompletedTitle,
            Translations.MigrationCompletedDescription,
            Translations.MigrationRelaunchButton,
            string.Empty,
            true,
            false),
        _ => new(
            Translations.MigrationRemoteTitle,
            Translations.MigrationRemoteDescription,
            string.Empty,
            string.Empty,
            false,
            false),
    };

    /// <summary>
    /// Both failure steps offer retry and logs; unmatched steps reuse the remote-failure text,
    /// though ApplyStep calls this only for the two failure steps.
    /// </summary>
    private static MigrationErrorState GetErrorState(MigrationStep step) => step switch
    {
        MigrationStep.SubscriptionMigrationFailed => new(
            Translations.MigrationErrorTitle,
            Translations.MigrationErrorDescription,
            Translations.MigrationTryAgainButton,
            Translations.MigrationAccessLogsButton,
            true),
        MigrationStep.LocalSubscriptionsMigrationFailed => new(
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
    /// Normal-screen values in the order that ApplyStep copies them into the bound properties.
    /// </summary>
    private readonly record struct MigrationUiState(
        string Title,
        string Description,
        string PrimaryActionText,
        string SecondaryActionText,
        bool IsPrimaryActionVisible,
        bool IsSecondaryActionVisible);

    /// <summary>
    /// Error-screen values; there is no primary-visibility flag because the retry button has no
    /// visibility property.
    /// </summary>
    private readonly record struct MigrationErrorState(
        string Title,
        string Description,
        string PrimaryActionText,
        string SecondaryActionText,
        bool IsSecondaryActionVisible);
}
