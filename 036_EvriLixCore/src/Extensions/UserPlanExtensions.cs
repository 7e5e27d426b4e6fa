/*
 * Turns a user plan into a free check, an onboarding visibility tier and an analytics label.
 */
using EvriLix.Core.Analytics.Enums;
using EvriLix.Data.Enums;

namespace EvriLix.Core.Extensions
{
    public static class UserPlanExtensions
    {
        public static bool IsFreemium(this UserPlan userPlan)
        {
            return userPlan == UserPlan.Freemium;
        }

        /// <summary>
        /// Business has no onboarding tier of its own and shares Premium's. Unlisted plan values
        /// fall back to Freemium.
        /// </summary>
        public static OnboardingItemVisibilityEnum ToOnboardingEnum(this UserPlan userPlan)
        {
            switch (userPlan)
            {
                case UserPlan.Freemium:
                    return OnboardingItemVisibilityEnum.Freemium;
                case UserPlan.Premium:
                    return OnboardingItemVisibilityEnum.Premium;
                case UserPlan.Business:
                    return OnboardingItemVisibilityEnum.Premium;
                default:
                    return OnboardingItemVisibilityEnum.Freemium;
            }
        }
        
        /// <summary>
        /// Each known plan gets its own label. Any unlisted value counts as Free, the same as
        /// Freemium.
        /// </summary>
        public static AnalyticsLabel ToAnalyticsLabel(this UserPlan userPlan)
        {
            switch (userPlan)
            {
                case UserPlan.Freemium:
                    return AnalyticsLabel.Free;
                case UserPlan.Premium:
                    return AnalyticsLabel.Premium;
                case UserPlan.Business:
                    return AnalyticsLabel.Business;
                default:
                    return AnalyticsLabel.Free;
            }
        }
    }
}
