/*
 * Immutable bundle of what one popup shows: its config item, its step number out of the total, and
 * the action it offers.
 */
using EvriLix.OnboardingUI.Interfaces;

namespace EvriLix.OnboardingUI.Models
{
    public class PopupDisplayData
    {
        /// <summary>
        /// Values are stored as given, with no check that currentStep lies within maxSteps.
        /// </summary>
        public PopupDisplayData(OnboardingPopupConfigItem item, int currentStep, int maxSteps, IPopupAction action)
        {
            Item = item;
            CurrentStep = currentStep;
            MaxSteps = maxSteps;
            Action = action;
        }

        public OnboardingPopupConfigItem Item { get; }

        public int CurrentStep { get; }

        public int MaxSteps { get; }

        public IPopupAction Action { get; }
    }
}
