/*
 * Mutable struct that holds the progress of one onboarding run.
 */
using EvriLix.Data.Client.Models;

namespace EvriLix.OnboardingUI.Models
{
    public struct OnboardingState
    {
        public bool LockerWasCreated { get; set; }

        public FrameworkElementWrapper UploadedFileElement { get; set; }

        public string UploadedFileName { get; set; }

        /// <summary>
        /// Returns the zero value: the flag is false and the element and file name are null.
        /// </summary>
        public static OnboardingState GetDefault()
        {
            return new OnboardingState();
        }
    }
}
