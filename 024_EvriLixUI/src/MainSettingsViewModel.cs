/*
 * Hosts the settings screen tabs and tracks which tab is selected and whether an update notice
 * should show. SelectedTabIndex is set directly by the local Go commands and also by
 * SettingsTabChangedMessage, which child tabs such as the account and appearance tabs publish
 * because they cannot reach this instance. Three different background-update notifications all set
 * UpdateNotificationExist to true, and nothing in this class sets it back to false. QuitSettings
 * leaves the screen by publishing ActivateUnlockedScreenMessage with the injected activity list
 * view model.
 */
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.UI.Core;

namespace EvriLix.UI;

public partial class MainSettingsViewModel :
    BaseViewModel,
    INotificationHandler<SettingsTabChangedMessage>,
    INotificationHandler<BackgroundUpdateAppShutdownRequestedMessage>,
    INotificationHandler<BackgroundUpdateFinishedMessage>,
    INotificationHandler<BackgroundUpdateSystemRebootRequestedMessage>
{
    private readonly IMediator _mediator;
    private readonly ActivityListViewModel _activityListViewModel;
    private readonly IWindowShowingService _windowShowingService;
    private readonly IProcessStartService _processStartService;

    /// <summary>
    /// Bound by the view as the selected tab; its values come from TabIndexes constants.
    /// </summary>
    [ObservableProperty]
    private int _selectedTabIndex;

    /// <summary>
    /// Becomes true after any of the three background-update messages and stays true for the life
    /// of this instance.
    /// </summary>
    [ObservableProperty]
    private bool _updateNotificationExist;
    public AppearanceTabViewModel AppearanceTabViewModel { get; }

    public PasswordAndHelpTabViewModel PasswordAndHelpTabViewModel { get; }

    public SettingsTabViewModel SettingsTabViewModel { get; }
    public AccountTabViewModel AccountTabViewModel { get; }

    /// <summary>
    /// Recomputed on every read, and no change notification is raised for it here, so bindings see
    /// the mode that was current when they read it.
    /// </summary>
    public bool IsWhatsNewVisible => AppModeReader.GetAppMode() == AppRuntimeMode.TrustedLocations;

    public MainSettingsViewModel(IMediator mediator, IWindowShowingService windowShowingService,
        ActivityListViewModel activityListViewModel, AccountTabViewModel accountTabViewModel,
        AppearanceTabViewModel appearanceTabViewModel, PasswordAndHelpTabViewModel passwordAndHelpTabViewModel,
        IProcessStartService processStartService, SettingsTabViewModel settingsTabViewModel)
    {
        _processStartService = processStartService;
        SettingsTabViewModel = settingsTabViewModel;
        PasswordAndHelpTabViewModel = passwordAndHelpTabViewModel;
        AppearanceTabViewModel = appearanceTabViewModel;
        AccountTabViewModel = accountTabViewModel;
        _activityListViewModel = activityListViewModel;
        _mediator = mediator;
        _windowShowingService = windowShowingService;
    }

    [RelayCommand]
    private Task QuitSettings()
    {
        // The injected ActivityListViewModel instance travels inside the message to whichever
        // handler activates the unlocked screen.
        return _mediator.Publish(new ActivateUnlockedScreenMessage(_activityListViewModel));
    }

    [RelayCommand]
    private Task GoToPasswordAndHelpTab()
    {
        // Setting SelectedTabIndex raises change notification through the generated property,
        // which is what moves the view to the new tab.
        SelectedTabIndex = TabIndexes.Security;
        return Task.CompletedTask;
    }

    [RelayCommand]
    private Task GoToAccount()
    {
        SelectedTabIndex = TabIndexes.Account;
        return Task.CompletedTask;
    }

    [RelayCommand]
    private Task GoToSettingsTab()
    {
        SelectedTabIndex = TabIndexes.Settings;
        return Task.CompletedTask;
    }

    [RelayCommand]
    private Task BackToMainSettings()
    {
        SelectedTabIndex = TabIndexes.MainSettings;
        return Task.CompletedTask;
    }

    [RelayCommand]
    private void ShowWhatsNew()
    {
        // The factory lambda builds a fresh dialog view model on each call and passes it the same
        // process start service.
        _windowShowingService.ShowWindow<WhatsNewDialogView, WhatsNewDialogViewModel>(
            () => new WhatsNewDialogViewModel(_processStartService) {LearnMoreUrl = string.Empty}
        );
    }

    public Task Handle(SettingsTabChangedMessage notification, CancellationToken cancellationToken)
    {
        // The SelectedTabId is taken as given, without a range check. For example, the account
        // tab's back command publishes TabIndexes.MainSettings, and that value ends up here as the
        // selected tab.
        SelectedTabIndex = notification.SelectedTabId;

        return Task.CompletedTask;
    }

    /// <summary>
    /// All three update handlers do the same thing, so the view cannot tell which kind of update
    /// caused the notice.
    /// </summary>
    public Task Handle(BackgroundUpdateAppShutdownRequestedMessage notification, CancellationToken cancellationToken)
    {
        UpdateNotificationExist = true;
        return Task.CompletedTask;
    }

    public Task Handle(BackgroundUpdateFinishedMessage notification, CancellationToken cancellationToken)
    {
        UpdateNotificationExist = true;
        return Task.CompletedTask;
    }

    public Task Handle(BackgroundUpdateSystemRebootRequestedMessage notification, CancellationToken cancellationToken)
    {
        UpdateNotificationExist = true;
        return Task.CompletedTask;
    }
}
