/*
 * Backs a three-page What's New dialog: CurrentPageIndex selects the title and description from
 * parallel arrays, and the derived properties are re-announced whenever it changes. Next advances
 * up to the last page, and Done calls the close callback supplied by the owner. The remaining
 * commands open web pages in the default browser or toggle an enlarged QR preview.
 */
using System;
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EvriLix.Resources.LanguageTranslations;
using EvriLix.UI.Core;

namespace EvriLix.UI.Dialogs.ViewModels;

public partial class WhatsNewDialogViewModel : BaseViewModel
{
    private static readonly string[] Titles = [
        Translations.WhatsNewPage1Title,
        Translations.WhatsNewPage2Title,
        Translations.WhatsNewPage3Title,
    ];

    private static readonly string[] Descriptions = [
        Translations.WhatsNewPage1Description,
        Translations.WhatsNewPage2Description,
        Translations.WhatsNewPage3Description,
    ];

    /// <summary>
    /// Must equal the arrays' length minus one; Next and IsLastPage rely on it, and a larger value
    /// would index past the arrays.
    /// </summary>
    private const int LastPageIndex = 2;

    public Action? CloseAction { get; set; }

    [ObservableProperty]
    private int _currentPageIndex;

    [ObservableProperty]
    private bool _isQrEnlarged;

    [ObservableProperty]
    private string _learnMoreUrl = "https://help.vault.example/hc/en-us/articles/44276649257745";

    /// <summary>
    /// The computed properties have no backing fields, so bindings refresh only because their
    /// change notifications are raised here.
    /// </summary>
    partial void OnCurrentPageIndexChanged(int value)
    {
        OnPropertyChanged(nameof(CurrentTitle));
        OnPropertyChanged(nameof(CurrentDescription));
        OnPropertyChanged(nameof(CurrentImageAlt));
        OnPropertyChanged(nameof(IsLastPage));
    }

    public string CurrentTitle => Titles[CurrentPageIndex];
    public string CurrentDescription => Descriptions[CurrentPageIndex];
    public string CurrentImageAlt => string.Format(Translations.WhatsNewImageAltFormat, CurrentTitle);
    public bool IsLastPage => CurrentPageIndex == LastPageIndex;

    [RelayCommand]
    private void Next()
    {
        if (CurrentPageIndex < LastPageIndex)
        {
            CurrentPageIndex++;
        }
    }

    [RelayCommand]
    private void Done() => CloseAction?.Invoke();

    [RelayCommand]
    private void LearnMore()
    {
        if (!string.IsNullOrEmpty(LearnMoreUrl))
        {
            // UseShellExecute lets the operating system open the URL with the default browser.
            Process.Start(new ProcessStartInfo(LearnMoreUrl) { UseShellExecute = true });
        }
    }

    [RelayCommand]
    private void ToggleQrPreview() => IsQrEnlarged = !IsQrEnlarged;

    [RelayCommand]
    private void OpenWebAccess()
    {
        Process.Start(new ProcessStartInfo("https://web.vault.example/") { UseShellExecute = true });
    }
}
