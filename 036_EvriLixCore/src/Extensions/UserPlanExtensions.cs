using EvriLix.Core.Analytics.Enums;
using EvriLix.Data.Enums;

namespace EvriLix.Core.Extensions
{
    public static class UserPlanExtensions
    {
        public static bool IsFreemium(this UserPlan userPlan)
        {
            return userPlan == UserPlan.Free;
        }

        /// <summary>
        /// Business sees the same onboarding items as Premium, and any plan not listed falls back
        /// to free-only.
        /// </summary>
        public static OnboardingItemVisibilityEnum ToOnboardingEnum(this UserPlan userPlan)
        {
            switch (userPlan)
            {
                case UserPlan.Free:
                    return OnboardingItemVisibilityEnum.FreeOnly;
                case UserPlan.Premium:
                    return OnboardingItemVisibilityEnum.PremiumOnly;
                case UserPlan.Business:
                    return OnboardingItemVisibilityEnum.PremiumOnly;
                default:
                    return OnboardingItemVisibilityEnum.FreeOnly;
            }
        }
        
        /// <summary>
        /// Plans not listed are reported under the Free label, so analytics cannot tell them apart
        /// from free users.
        /// </summary>
        public static AnalyticsLabel ToAnalyticsLabel(this UserPlan userPlan)
        {
            switch (userPlan)
            {
                case UserPlan.Free:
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
