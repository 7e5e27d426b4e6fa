using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Data.Languages;
using EvriLix.OnboardingUI.Interfaces;
using EvriLix.OnboardingUI.Messages;
using EvriLix.OnboardingUI.Models;

namespace EvriLix.OnboardingUI.Services.PopupActions
{
    /// <summary>
    /// Opens the file uploaded during onboarding in the file explorer (PreviewFileFromOnboardingMessage) and
    /// reports the state once the explorer says that a file was previewed.
    /// </summary>
    public class PreviewLocalPopupAction : IPopupAction, IHandle<FilePreviewedMessage>
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly Subject<OnboardingState> _subject = new Subject<OnboardingState>();
        private OnboardingState? _runningState;

        public PreviewLocalPopupAction(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _eventAggregator.SubscribeOnUIThread(this);
        }

        public Task Run(OnboardingState state)
        {
            _runningState = state;
            return _eventAggregator.PublishOnUIThreadAsync(new PreviewFileFromOnboardingMessage(state.UploadedFileName));
        }

        public Task<bool> ShouldShow(OnboardingPopupConfigItem item, OnboardingState state)
        {
            return Task.FromResult(true);
        }

        public IObservable<OnboardingState> Result => _subject.AsObservable();

        public bool AllowsSkip => false;

        public string Name => Strings.PopupGotIt;

        public Task HandleAsync(FilePreviewedMessage message, CancellationToken cancellationToken)
        {
            if (_runningState is { } state)
            {
                _runningState = null;
                _subject.OnNext(state);
            }

            return Task.CompletedTask;
        }
    }
}
