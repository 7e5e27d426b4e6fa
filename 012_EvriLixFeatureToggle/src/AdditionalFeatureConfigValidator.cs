/*
 * Decides whether a feature flag's extra JSON conditions allow it for the current user, as an
 * ICustomValidator that receives the flag's JSON object. The object becomes AdditionalData, and a
 * null object or result passes. Otherwise three checks must all pass: the environment, the user
 * plan and the test-group range. CurrentUser is injected once and read only inside Validate.
 */
using FeatureConfig.Core.Interfaces;
using Newtonsoft.Json.Linq;
using EvriLix.Core.Extensions;
using EvriLix.Core.UserSession;
using EvriLix.Data.Tray.Enums;
using EvriLix.FeatureToggle.Models;

namespace EvriLix.FeatureToggle
{
    public class AdditionalFeatureConfigValidator : ICustomValidator
    {
        private readonly CurrentUser _currentUser;

        public AdditionalFeatureConfigValidator(CurrentUser currentUser)
        {
            _currentUser = currentUser;
        }

        public bool Validate(JObject jObject)
        {
            var additional = jObject?.ToObject<AdditionalData>();

            if (additional is null)
            {
                return true;
            }

            // A UserPlan of 0 stands for "any plan"; with no range as well, only the environment
            // could restrict, so only it is checked on this path.
            if (additional is { Availability: null, UserPlan: 0 })
            {
                return EvaluateEnvironment(additional);
            }

            var isEnvironmentSafe = EvaluateEnvironment(additional);

            // Short-circuiting means _currentUser.User is read here only when the flag names a
            // plan, and in the range check only when a range is given.
            var isUserPlanSafe = additional.UserPlan == 0 || _currentUser.User.UserPlan == additional.UserPlan;
            var isAvailabilityRangeSafe = additional.Availability is null || FitsInAvailabilityRange(additional.Availability);
            return isUserPlanSafe && isAvailabilityRangeSafe && isEnvironmentSafe;
        }

        private static bool EvaluateEnvironment(AdditionalData additional)
        {
            // With no environment listed the flag passes; otherwise the list must mention the
            // PROD build type's description.
            return !EnvironmentExists(additional) || EnvironmentMatchFound(additional, ApplicationBuildType.PROD);
        }

        private static bool EnvironmentMatchFound(AdditionalData additional, ApplicationBuildType buildType)
        {
            // Environment is one string, so Contains is a case-sensitive ordinal substring test,
            // not a match against separate entries.
            return EnvironmentExists(additional) && additional.Environment!.Contains(buildType.ToDescription());
        }

        private static bool EnvironmentExists(AdditionalData additional)
        {
            return additional?.Environment is not null;
        }

        private bool FitsInAvailabilityRange(Availability availabilityOfFeature)
        {
            var testGroup = _currentUser.User.TestGroup;
            // Both bounds are inclusive: with Minimum 10 and Maximum 20, test group 20 passes and
            // 21 fails.
            if (availabilityOfFeature.Minimum <= testGroup && testGroup <= availabilityOfFeature.Maximum)
            {
                return true;
            }

            return false;
        }
    }
}
