/*
 * Backs the main settings tab by copying stored settings into three bindable properties. User
 * toggles are written back to the auto-start manager or the settings repository, and navigation
 * commands publish mediator messages that switch tabs. The properties refresh whenever the
 * repository reports that it has loaded or changed. As a mediator notification handler, the class
 * also updates the theme label when a theme change message arrives.
 */
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using EvriLix.Resources;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.UI.Core;
using R3;

namespace EvriLix.UI;

public partial class SettingsTabViewModel : BaseViewModel, INotificationHandler<ApplicationThemeModeChangedMessage>
{
private readonly IAppSettingsRepository _appSettingsRepository;
private readonly IAutoStartupManager _autoStartupManager;
private readonly IMediator _mediator;

private readonly IProcessStartService _processStartService;

public VersionSettingBarViewModel VersionSettingBarViewModel { get; }

public SettingsTabViewModel(VersionSettingBarViewModel versionSettingBarViewModel, IAppSettingsRepository appSettingsRepository, IAutoStartupManager autoStartupManager, IProcessStartService processStartService, IMediator mediator)
{
    VersionSettingBarViewModel = versionSettingBarViewModel;
    _appSettingsRepository = appSettingsRepository;
    _autoStartupManager = autoStartupManager;
    _processStartService = processStartService;
    _mediator = mediator;

    // Both repository streams call ShowSettings, so the properties keep their defaults (false and
    // an empty theme label) until one of the streams emits.
    appSettingsRepository.OnLoaded.Subscribe(ShowSettings);
    appSettingsRepository.OnChanged.Subscribe(ShowSettings);
}

private void ShowSettings(IAppSettingsRepository repository)
{
    // The run-on-startup value comes from the auto-start manager, not from the repository, even
    // though a repository event triggers the refresh.
    RunOnStartUp = _autoStartupManager.IsAutoRunEnabled();
    // The stored flag is inverted here, so a skipped value of true shows AskBeforeLargeDeletions
    // as false.
    AskBeforeLargeDeletions = !repository.IsLargeDeleteConfirmationSkipped();
    SelectedThemeString = repository.IsDarkMode() ? Translations.DarkModeLabel : Translations.LightModeLabel;
}

[ObservableProperty]
private string _selectedThemeString = string.Empty;

[ObservableProperty]
private bool _runOnStartUp;

[ObservableProperty]
private bool _askBeforeLargeDeletions;

[RelayCommand]
private Task MfaLink()
{
    _processStartService.StartProcess("https://account.vault.example/account-settings/account-security/?utm_source=app_windows&utm_medium=app&utm_campaign=app_windows_MFA_settings");

    return Task.CompletedTask;
}

[RelayCommand]
private async Task BackToMainSettings()
{
    await _mediator.Publish(new SettingsTabChangedMessage { SelectedTabId = TabIndexes.MainSettings });
}

[RelayCommand]
private async Task GoToAppearance()
{
    await _mediator.Publish(new SettingsTabChangedMessage { SelectedTabId = TabIndexes.Appearance });
}

[RelayCommand]
private Task ViewLogs()
{
    _processStartService.StartProcess(AppConstants.LOGS_DIRECTORY_PATH);

    return Task.CompletedTask;
}

[RelayCommand]
private Task ToggleRunOnStartUp()
{
    // The command acts on whatever value RunOnStartUp holds when it runs.
    if (RunOnStartUp)
    {
        _autoStartupManager.EnableAutoRun();
    }
    else
    {
        _autoStartupManager.DisableAutoRun();
    }

    return Task.CompletedTask;
}

[RelayCommand]
private Task ToggleAskBeforeLargeDeletions()
{
    // Converts back to the stored form: when AskBeforeLargeDeletions is true, this passes false to
    // the skip setter.
    return _appSettingsRepository.SetLargeDeleteConfirmationSkipped(!AskBeforeLargeDeletions);
}

public Task Handle(ApplicationThemeModeChangedMessage notification, CancellationToken cancellationToken)
{
    // Uses the same label mapping as ShowSettings, so repository refreshes and theme messages
    // produce matching text.
    SelectedThemeString = notification.IsDarkMode ? Translations.DarkModeLabel : Translations.LightModeLabel;
    return Task.CompletedTask;
}
}
