/*
 * Lets the user pick a light or dark theme and keeps IsDarkTheme matching the stored setting. The
 * constructor subscribes to the repository's OnLoaded and OnChanged streams, so IsDarkTheme is
 * read again from the repository whenever settings load or change. Each theme command stores the
 * choice first, then publishes ApplicationThemeModeChangedMessage, and only then switches the
 * styles.
 */
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.UI.Core;
using R3;

namespace EvriLix.UI;

public partial class AppearanceTabViewModel : BaseViewModel
{
    private readonly IAppSettingsRepository _appSettingsRepository;
    private readonly IStylesManager _stylesManager;
    private readonly IMediator _mediator;
    
    [ObservableProperty]
    private bool _isDarkTheme;

    public AppearanceTabViewModel(IAppSettingsRepository appSettingsRepository, IStylesManager stylesManager, IMediator mediator)
    {
        _appSettingsRepository = appSettingsRepository;
        _stylesManager = stylesManager;
        _mediator = mediator;
        // Without the OnLoaded subscription, IsDarkTheme would stay false until some change fired,
        // even when the stored mode is dark.
        appSettingsRepository.OnLoaded.Subscribe(repository =>
        {
            IsDarkTheme = repository.IsDarkMode();
        });
        appSettingsRepository.OnChanged.Subscribe(repository =>
        {
            IsDarkTheme = repository.IsDarkMode();
        });
    }

    [RelayCommand]
    private async Task DarkModeSelected()
    {
        // The setting is saved before anything is announced or applied, so handlers of the message
        // and the OnChanged subscriber read the new mode.
        await _appSettingsRepository.SetDarkMode();
        await _mediator.Publish(new ApplicationThemeModeChangedMessage {IsDarkMode = true});
        _stylesManager.ChangeTheme(true);
    }

    [RelayCommand]
    private async Task LightModeSelected()
    {
        await _appSettingsRepository.SetLightMode();
        await _mediator.Publish(new ApplicationThemeModeChangedMessage {IsDarkMode = false});
        _stylesManager.ChangeTheme(false);
    }

    [RelayCommand]
    private async Task GoToSettingsTab()
    {
        // Publishes the tab change instead of setting an index, because this class holds no
        // reference to the settings host.
        await _mediator.Publish(new SettingsTabChangedMessage { SelectedTabId = TabIndexes.Settings });
    }
}
