/*
 * A popup action that does no work of its own: running it publishes the given onboarding state on
 * its result stream and finishes at once, and it always asks to be shown.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using EvriLix.Data.Languages;
using EvriLix.OnboardingUI.Interfaces;
using EvriLix.OnboardingUI.Models;

namespace EvriLix.OnboardingUI.Services.PopupActions {
    public class EmptyPopupAction : IPopupAction {
        public Task Run(OnboardingState state) {
            // Subject is hot, so only observers already subscribed to Result receive this state;
            // one that subscribes after Run sees nothing.
            _subject.OnNext(state);
            return Task.CompletedTask;
        }

        public Task<bool> ShouldShow(OnboardingPopupConfigItem item ,OnboardingState state) {
            return Task.FromResult(true);
        }

        private readonly Subject<OnboardingState> _subject = new Subject<OnboardingState>();
        public IObservable<OnboardingState> Result => _subject.AsObservable();
        public bool AllowsSkip => false;
        public string Name => Strings.PopupGotIt;
    }
}
