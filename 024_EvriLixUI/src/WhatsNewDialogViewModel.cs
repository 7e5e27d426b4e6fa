/*
 * View model for a three-page What's New dialog. CurrentPageIndex selects the localized title and
 * description, and its change hook raises notifications for each property derived from it. Next
 * advances the page until the last one, and Done calls a close action supplied by the host. The
 * remaining commands toggle UI flags or open external pages through the process start service.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EvriLix.Resources;
using EvriLix.Shared.Contracts;
using EvriLix.UI.Core;

namespace EvriLix.UI;

public partial class WhatsNewDialogViewModel : BaseViewModel
{
    /// <summary>
    /// This is the index of the third page. It must stay in step with the entry counts of Titles
    /// and Descriptions, which CurrentPageIndex indexes directly.
    /// </summary>
    private const int LastPageIndex = 2;
    private readonly IProcessStartService _processStartService;
    [ObservableProperty]
    private int _currentPageIndex;
    [ObservableProperty]
    private bool _isQrEnlarged;
    [ObservableProperty]
    private bool _isAnimationPlaying = true;
    [ObservableProperty]
    private string _learnMoreUrl =
        "https://support.example/hc/en-us/articles/44276649257745";
    public WhatsNewDialogViewModel(IProcessStartService processStartService)
    {
        _processStartService = processStartService;
    }
    /// <summary>
    /// The code that shows the dialog sets this. If it is left null, Done does nothing.
    /// </summary>
    public Action? CloseAction { get; set; }
    private static readonly string[] Titles =
    [
        Translations.WhatsNewPage1Title,
        Translations.WhatsNewPage2Title,
        Translations.WhatsNewPage3Title,
    ];
    private static readonly string[] Descriptions =
    [
        Translations.WhatsNewPage1Description,
        Translations.WhatsNewPage2Description,
        Translations.WhatsNewPage3Description,
    ];
    public string CurrentTitle => Titles[CurrentPageIndex];
    public string CurrentDescription => Descriptions[CurrentPageIndex];
    public string CurrentImageAlt =>
        string.Format(Translations.WhatsNewImageAltFormat, CurrentTitle);
    public bool IsLastPage => CurrentPageIndex == LastPageIndex;
    /// <summary>
    /// This is the partial hook generated for the ObservableProperty. Without these calls, bindings
    /// to the computed properties would not refresh when the page changes.
    /// </summary>
    partial void OnCurrentPageIndexChanged(int value)
    {
        OnPropertyChanged(nameof(CurrentTitle));
        OnPropertyChanged(nameof(CurrentDescription));
        OnPropertyChanged(nameof(CurrentImageAlt));
        OnPropertyChanged(nameof(IsLastPage));
    }
    [RelayCommand]
    private void Next()
    {
        // Next stops at index 2. Pressing it on the last page leaves the index unchanged instead
        // of running past the end of the arrays.
        if (CurrentPageIndex < LastPageIndex)
        {
            CurrentPageIndex++;
        }
    }
    [RelayCommand]
    private void Done()
    {
        CloseAction?.Invoke();
    }
    [RelayCommand]
    private void LearnMore()
    {
        // LearnMoreUrl is observable and can be changed, so an empty value starts no process.
        if (!string.IsNullOrEmpty(LearnMoreUrl))
        {
            _processStartService.StartProcess(LearnMoreUrl);
        }
    }
    [RelayCommand]
    private void ToggleQrPreview()
    {
        IsQrEnlarged = !IsQrEnlarged;
    }
    [RelayCommand]
    private void ToggleAnimation()
    {
        IsAnimationPlaying = !IsAnimationPlaying;
    }
    [RelayCommand]
    private void OpenWebAccess()
    {
        _processStartService.StartProcess("https://cloud.example/");
    }
    [RelayCommand]
    private void OpenMobileApp()
    {
        _processStartService.StartProcess(
            "https://app.onelink.example/GQWF/ro4kztf0?af_qr=true"
        );
    }
}
