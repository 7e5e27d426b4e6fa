/*
 * Loads the app's WPF resource dictionaries into Application.Current and swaps between light and
 * dark theme sets as settings require. Init merges the fixed global styles once, appends the theme
 * pair, then subscribes to settings load and change events. Each theme switch trims the merged
 * list back to the global styles and appends the other pair, so the global styles must stay first
 * in that list.
 */
using EvriLix.Shared.Contracts;
using R3;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace EvriLix.UI;
using Application = System.Windows.Application;

internal class StylesManager(IAppSettingsRepository settingsRepository) : IStylesManager
{
    /// <summary>
    /// Their count marks where theme dictionaries begin. Adding or removing entries here shifts
    /// that boundary, and any dictionary merged after them elsewhere is removed on the next theme
    /// reset.
    /// </summary>
    private static readonly Uri[] _staticGlobalStyles =
    [
        new("EvriLix.UI.Core;component/Styles/Typography/FontStyles.xaml", UriKind.Relative),
        new("EvriLix.UI.Core;component/Controls/Buttons/ExtendedButtonStyle.xaml", UriKind.Relative),
        new("EvriLix.UI.Core;component/Controls/RippleStyle.xaml", UriKind.Relative),
        new("EvriLix.UI.Core;component/Controls/TextBoxes/ExtendedTextBoxStyle.xaml", UriKind.Relative),
        new("EvriLix.UI.Core;component/Controls/Notifications/DialogNotificationStyle.xaml", UriKind.Relative),
        new("EvriLix.UI.Core;component/Styles/GlobalFocusStyles.xaml", UriKind.Relative),

        new("EvriLix.UI;component/Styles/FontStyles.xaml", UriKind.Relative),
        new("EvriLix.UI;component/Styles/LinkStyles.xaml", UriKind.Relative),
        new("EvriLix.UI;component/Styles/ButtonStyles.xaml", UriKind.Relative),
        new("EvriLix.UI;component/Styles/InputStyles.xaml", UriKind.Relative),
        new("EvriLix.UI;component/Styles/StatusDropDownStyles.xaml", UriKind.Relative),
        new("EvriLix.UI;component/Styles/ScrollStyles.xaml", UriKind.Relative),
        new("EvriLix.UI;component/Styles/PopupStyle.xaml", UriKind.Relative),
    ];

    private static readonly Uri[] _lightModeStyles =
    [
        new("EvriLix.UI.Core;component/Styles/Colors/LightTheme/Brushes.xaml", UriKind.Relative),
        new("EvriLix.UI;component/Styles/LightTheme/IconSources.xaml", UriKind.Relative)
    ];

    private static readonly Uri[] _darkModeStyles =
    [
        new("EvriLix.UI.Core;component/Styles/Colors/DarkTheme/Brushes.xaml", UriKind.Relative),
        new("EvriLix.UI;component/Styles/DarkTheme/IconSources.xaml", UriKind.Relative)
    ];

    /// <summary>
    /// Starts false, so the first reset in Init applies the light theme until settings load.
    /// </summary>
    private bool _isDarkMode;

    /// <summary>
    /// Resources.Add throws on a key that already exists, so this must run only once per
    /// application.
    /// </summary>
    private static void SetStaticGlobalResources()
    {
        // This breaks theming if added to dictionary .xaml file

        System.Windows.Application.Current.Resources.Add(SystemParameters.MenuPopupAnimationKey, PopupAnimation.None);

        foreach (var style in _staticGlobalStyles)
        {
            var resource = new ResourceDictionary { Source = style };
            System.Windows.Application.Current.Resources.MergedDictionaries.Add(resource);
        }
    }

    /// <summary>
    /// Assumes the first merged dictionaries are exactly the global styles. Everything after them
    /// is removed, and the pair for the current _isDarkMode is appended.
    /// </summary>
    private void ResetStyleResources()
    {
        // Resource dictionaries can only be added on the main thread
        if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
        {
            // Invoke blocks the caller until the UI thread has finished the reset.
            System.Windows.Application.Current.Dispatcher.Invoke(ResetStyleResources);
            return;
        }

        var mergedDictionaries = System.Windows.Application.Current.Resources.MergedDictionaries;

        while (mergedDictionaries.Count > _staticGlobalStyles.Length)
        {
            mergedDictionaries.RemoveAt(mergedDictionaries.Count - 1);
        }

        var newStyles = _isDarkMode ? _darkModeStyles : _lightModeStyles;
        foreach (var style in newStyles)
        {
            var resource = new ResourceDictionary { Source = style };
            mergedDictionaries.Add(resource);
        }
    }

    public void Init()
    {
        SetStaticGlobalResources();

        ResetStyleResources();

        // On load, the flag is set and the reset runs even if the value is unchanged. Later
        // changes go through ChangeTheme, which skips a redundant reset.
        settingsRepository.OnLoaded.Subscribe(repository =>
        {
            _isDarkMode = repository.IsDarkMode();
            ResetStyleResources();
        });

        settingsRepository.OnChanged.Subscribe(repository => ChangeTheme(repository.IsDarkMode()));
    }

    public void ChangeTheme(bool isDark)
    {
        if (_isDarkMode == isDark)
        {
            return;
        }

        _isDarkMode = isDark;
        ResetStyleResources();
    }
}
