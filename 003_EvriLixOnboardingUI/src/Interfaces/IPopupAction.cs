using System;
using System.Threading.Tasks;
using EvriLix.OnboardingUI.Models;

namespace EvriLix.OnboardingUI.Interfaces
{
    /// <summary>
    /// What an onboarding popup's button does: Run acts on the onboarding state and reports the state that
    /// follows through Result.
    /// </summary>
    public interface IPopupAction
    {
        Task Run(OnboardingState state);

        Task<bool> ShouldShow(OnboardingPopupConfigItem item, OnboardingState state);

        IObservable<OnboardingState> Result { get; }

        bool AllowsSkip { get; }

        string Name { get; }
    }
}
