/*
 * Immutable conditions for a flag, read from JSON. Newtonsoft fills the getter-only properties
 * through the constructor, matching its parameters by name.
 */
using EvriLix.Data.Enums;
using EvriLix.Data.Tray.Enums;
using EvriLix.FeatureToggle.Converters;
using Newtonsoft.Json;

namespace EvriLix.FeatureToggle.Models
{
    public class AdditionalData
    {
        /// <summary>
        /// An optional test-group range, parsed by AvailabilityConverter.
        /// </summary>
        [JsonConverter(typeof(AvailabilityConverter))]
        public Availability? Availability { get; }
        /// <summary>
        /// When this value is absent from the JSON, the constructor receives the enum's 0, which
        /// the validator treats as any plan.
        /// </summary>
        public UserPlan UserPlan { get; }
        public string? Environment { get; }

        public AdditionalData(Availability? availability, UserPlan userPlan, string? environment)
        {
            Availability = availability;
            UserPlan = userPlan;
            Environment = environment;
        }
    }
}
