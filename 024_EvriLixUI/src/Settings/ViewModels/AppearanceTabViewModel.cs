/*
 * Lets the user switch between dark and light themes and keeps IsDarkTheme in step with the stored
 * settings. Each theme command saves the choice, then publishes the change, then applies the
 * matching styles.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using EvriLix.Shared.Contracts.AppSettings;
using EvriLix.Shared.Contracts.UI;
using EvriLix.Shared.Data.Messages;
using EvriLix.Shared.Data;
using EvriLix.UI.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using R3;

namespace EvriLix.UI.Settings.ViewModels;

public partial class AppearanceTabViewModel : BaseViewModel
{
    private readonly IAppSettingsRepository _appSettingsRepository;
    private readonly IStylesManager _stylesManager;
    private readonly IMediator _mediator;

    public AppearanceTabViewModel(
        IAppSettingsRepository appSettingsRepository,
        IStylesManager stylesManager,
        IMediator mediator)
    {
        this._appSettingsRepository = appSettingsRepository;
        this._stylesManager = stylesManager;
        this._mediator = mediator;

        // IsDarkTheme is filled in only when the repository raises OnLoaded, so it stays false
        // until the settings have loaded.
        appSettingsRepository.OnLoaded.Subscribe(
            repository =>
            {
                this.IsDarkTheme = repository.IsDarkMode();
            });
    }

    [ObservableProperty] private bool _isDarkTheme;

    [RelayCommand]
    private async Task DarkModeSelected()
    {
        // The choice is stored before any listener is notified.
        await this._appSettingsRepository.SetDarkMode();
        await this._mediator.Publish(new ApplicationThemeModeChangedMessage { IsDarkMode = true });
        this._stylesManager.ChangeTheme(true);
    }

    [RelayCommand]
    private async Task LightModeSelected()
    {
        await this._appSettingsRepository.SetLightMode();
        await this._mediator.Publish(new ApplicationThemeModeChangedMessage { IsDarkMode = false });
        this._stylesManager.ChangeTheme(false);
    }

    [RelayCommand]
    private async Task GoToSettingsTab()
    {
        // Asks listeners to select tab id 2.
        await this._mediator.Publish(new SettingsTabChangedMessage { SelectedTabId = 2 });
    }
}
