/*
 * Manages the settings screen, which shows one tab at a time chosen by SelectedTabIndex. The GoTo
 * and Back commands set that index directly, and a SettingsTabChangedMessage, such as the one the
 * password-and-help tab publishes with id 0, sets it through the MediatR handler. Three
 * background-update notifications all raise UpdateNotificationExist, and this class only ever sets
 * it to true. QuitSettings leaves the screen by publishing a message that carries the injected
 * activity list view model. The four tab view models are exposed read-only so the view can bind
 * each tab to its own context.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using EvriLix.Shared.Contracts.UI;
using EvriLix.Shared.Data.Enums;
using EvriLix.Shared.Data.Messages;
using EvriLix.Shared.Data;
using EvriLix.Shared;
using EvriLix.UI.ActivityList.ViewModels;
using EvriLix.UI.Core;
using EvriLix.UI.Dialogs.ViewModels;
using EvriLix.UI.Dialogs.Views;
using EvriLix.UI.Messages;

namespace EvriLix.UI.Settings.ViewModels;

public partial class MainSettingsViewModel(IMediator mediator, IWindowShowingService windowShowingService, ActivityListViewModel activityListViewModel,
    AccountTabViewModel accountTabViewModel, AppearanceTabViewModel appearanceTabViewModel, PasswordAndHelpTabViewModel passwordAndHelpTabViewModel,
    SettingsTabViewModel settingsTabViewModel) : BaseViewModel,
        INotificationHandler<SettingsTabChangedMessage>,
        INotificationHandler<BackgroundUpdateAppShutdownRequestedMessage>,
        INotificationHandler<BackgroundUpdateFinishedMessage>,
        INotificationHandler<BackgroundUpdateSystemRebootRequestedMessage>
{
    public AppearanceTabViewModel AppearanceTabViewModel { get; } = appearanceTabViewModel;
    public PasswordAndHelpTabViewModel PasswordAndHelpTabViewModel { get; } = passwordAndHelpTabViewModel;
    public SettingsTabViewModel SettingsTabViewModel { get; } = settingsTabViewModel;
    public AccountTabViewModel AccountTabViewModel { get; } = accountTabViewModel;

    /// <summary>
    /// The commands in this class map index 0 to the main page, 1 to account, 2 to settings and 3
    /// to password and help.
    /// </summary>
    [ObservableProperty]
    private int _selectedTabIndex;

    [ObservableProperty]
    private bool _updateNotificationExist;

    /// <summary>
    /// This is recomputed on every read but raises no change notification, so a binding shows the
    /// mode in effect when it last read the value.
    /// </summary>
    public bool IsWhatsNewVisible => AppModeReader.GetAppMode() == AppRuntimeMode.Real;

    [RelayCommand]
    private Task QuitSettings() => mediator.Publish(new ActivateUnlockedScreenMessage(activityListViewModel));

    [RelayCommand]
    private Task GoToPasswordAndHelpTab()
    {
        SelectedTabIndex = 3;
        return Task.CompletedTask;
    }

    [RelayCommand]
    private Task GoToAccount()
    {
        SelectedTabIndex = 1;
        return Task.CompletedTask;
    }

    [RelayCommand]
    private Task GoToSettingsTab()
    {
        SelectedTabIndex = 2;
        return Task.CompletedTask;
    }

    [RelayCommand]
    private Task BackToMainSettings()
    {
        SelectedTabIndex = 0;
        return Task.CompletedTask;
    }

    [RelayCommand]
    private void ShowWhatsNew()
    {
        // A factory is passed instead of an instance, so the service decides when to build the
        // dialog's view model.
        windowShowingService.ShowWindow<WhatsNewDialogView, WhatsNewDialogViewModel>(() => new WhatsNewDialogViewModel { LearnMoreUrl = string.Empty });
    }

    public Task Handle(SettingsTabChangedMessage notification, CancellationToken cancellationToken)
    {
        // The incoming id is applied as-is, with no check against the four known tab indexes.
        SelectedTabIndex = notification.SelectedTabId;

        return Task.CompletedTask;
    }

    public Task Handle(BackgroundUpdateAppShutdownRequestedMessage notification, CancellationToken cancellationToken)
    {
        // Shutdown, finished and reboot updates all raise the same flag, so the view cannot tell
        // them apart through this property.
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
