/*
 * Manages the WPF application-wide resource dictionaries for global styles and the light or dark
 * theme. Init adds a fixed list of static style dictionaries, then appends the two dictionaries
 * for the current theme. Later theme changes remove everything after the static entries and append
 * the other theme's pair. The theme comes from ChangeTheme or from the settings repository once
 * its load is reported.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

using EvriLix.Shared.Contracts.AppSettings;
using EvriLix.Shared.Contracts.UI;

using SystemParameters = System.Windows.SystemParameters;

namespace EvriLix.UI.Services;

internal class StylesManager : IStylesManager
{
    private readonly IAppSettingsRepository _settingsRepository;
    private bool _isDarkMode;
    /// <summary>
    /// Order matters: these occupy the first entries of the merged dictionaries, and the reset
    /// logic assumes that count (13) marks where theme dictionaries begin.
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

    /// <summary>
    /// Each theme contributes a brushes dictionary and an icon sources dictionary, so the theme
    /// section is always two entries.
    /// </summary>
    private static readonly Uri[] _lightModeStyles =
    [
        new("EvriLix.UI.Core;component/Styles/Colors/LightTheme/Brushes.xaml", UriKind.Relative),
        new("EvriLix.UI;component/Styles/LightTheme/IconSources.xaml", UriKind.Relative),
    ];

    private static readonly Uri[] _darkModeStyles =
    [
        new("EvriLix.UI.Core;component/Styles/Colors/DarkTheme/Brushes.xaml", UriKind.Relative),
        new("EvriLix.UI;component/Styles/DarkTheme/IconSources.xaml", UriKind.Relative),
    ];

    public StylesManager(
        IAppSettingsRepository settingsRepository
    )
    {
        _settingsRepository = settingsRepository;
    }

    /// <summary>
    /// Should run only once per application, because it adds a resource key and dictionaries
    /// without checking whether they are already present.
    /// </summary>
    private static void SetStaticGlobalResources()
    {
        // We want to disable popup animations because they are not suitable for tooltips that visually attached to their owner.
        Application.Current.Resources.Add(
            SystemParameters.MenuPopupAnimationKey,
            PopupAnimation.None
        );

        // Add static global styles
        foreach (Uri color in _staticGlobalStyles)
        {
            var colorDictionary = new ResourceDictionary
            {
                Source = color,
            };
            Application.Current.Resources.MergedDictionaries.Add(colorDictionary);
        }
    }

    private void ResetStyleResources()
    {
        var mergedDictionaries = Application.Current.Resources.MergedDictionaries;
        // With 13 static and 2 theme dictionaries, the count of 15 falls back to 13 before the new
        // theme pair is added; dictionaries merged later by other code would also be removed here.
        while (mergedDictionaries.Count > _staticGlobalStyles.Length)
        {
            mergedDictionaries.RemoveAt(mergedDictionaries.Count - 1);
        }

        // Theme dictionaries are appended last, so their brushes override any same-named keys in
        // the static styles.
        foreach (Uri color in _isDarkMode ? _darkModeStyles : _lightModeStyles)
        {
            var colorDictionary = new ResourceDictionary
            {
                Source = color
            };
            mergedDictionaries.Add(colorDictionary);
        }
    }

    /// <summary>
    /// Static styles must be merged first so the trim in ResetStyleResources keeps them; the first
    /// reset applies light mode because the flag starts false.
    /// </summary>
    public void Init()
    {
        SetStaticGlobalResources();

        // Reset theme resources
        ResetStyleResources();

        // When settings finish loading, the saved dark-mode choice replaces the default and the
        // resources are rebuilt.
        _settingsRepository.OnLoaded.Subscribe(repository =>
        {
            _isDarkMode = repository.IsDarkMode();
            ResetStyleResources();
        });
    }

    /// <summary>
    /// Only updates the in-memory flag and swaps resources; nothing here writes the choice back to
    /// settings.
    /// </summary>
    public void ChangeTheme(bool isDark)
    {
        _isDarkMode = isDark;
        ResetStyleResources();
    }
}
