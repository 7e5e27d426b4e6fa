/*
 * Drives a feedback banner whose visibility follows the feedback trigger's ShowRatingBanner
 * stream. Choosing a rating or dismissing hides the banner at once and records the dismissal in
 * app settings. Choosing also opens a comment window whose view model the factory builds for that
 * option. Dispose ends the stream subscription.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EvriLix.Shared.Contracts.AppSettings;
using EvriLix.Shared.Contracts.Reactive;
using EvriLix.Shared.Contracts.UI;
using EvriLix.UI.Core;
using EvriLix.UI.Feedback.Comment.ViewModels;
using EvriLix.UI.Feedback.Comment.Views;
using R3;

namespace EvriLix.UI.Feedback.Banner.ViewModels;

public sealed partial class FeedbackBannerViewModel : BaseViewModel, IDisposable
{
    private readonly IAppSettingsRepository _appSettingsRepository;
    private readonly IWindowShowingService _windowShowingService;
    private readonly Func<FeedbackOption, FeedbackCommentViewModel> _commentViewModelFactory;
    /// <summary>
    /// Kept only so that Dispose can detach from the trigger stream.
    /// </summary>
    private readonly IDisposable _subscription;

    [ObservableProperty]
    private bool _isVisible;

    public FeedbackBannerViewModel(
        IFeedbackTrigger feedbackTrigger,
        ITimeProvidersSource timeProvidersSource,
        IAppSettingsRepository appSettingsRepository,
        IWindowShowingService windowShowingService,
        Func<FeedbackOption, FeedbackCommentViewModel> commentViewModelFactory)
    {
        _appSettingsRepository = appSettingsRepository;
        _windowShowingService = windowShowingService;
        _commentViewModelFactory = commentViewModelFactory;

        // ObserveOn moves each value onto the dispatcher before it sets IsVisible, so the property
        // does not change on the emitting thread. The static lambda receives the view model as
        // state instead of capturing it.
        _subscription = feedbackTrigger.ShowRatingBanner
            .AsObservable()
            .ObserveOn(timeProvidersSource.Dispatcher)
            .Subscribe(this, static (shown, vm) => vm.IsVisible = shown);
    }

    [RelayCommand]
    private async Task Select(FeedbackOption option)
    {
        IsVisible = false;
        await _appSettingsRepository.SetFeedbackBannerDismissed();
        // The factory call is wrapped in a delegate, so the window service gets a way to build a
        // view model bound to the selected option.
        _windowShowingService.ShowWindow<FeedbackCommentView, FeedbackCommentViewModel>(() => _commentViewModelFactory(option));
    }

    [RelayCommand]
    private async Task Dismiss()
    {
        IsVisible = false;
        await _appSettingsRepository.SetFeedbackBannerDismissed();
    }

    public void Dispose()
    {
        _subscription.Dispose();
    }
}
