/*
 * Describes one onboarding popup as read from JSON by Newtonsoft.Json: the element it targets, its
 * text, placement and extra offsets, icon, action, entitlement and an alternative description.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using EvriLix.Data.Enums;

namespace EvriLix.OnboardingUI.Models
{
    public class OnboardingPopupConfigItem
    {
        public string Name { get; set; }

        public string Element { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// StringEnumConverter makes the JSON hold enum member names rather than numbers, and an
        /// unrecognised name fails deserialization.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public PlacementEnum Placement { get; set; }

        public int CustomHorizontalOffset { get; set; }

        public int CustomVerticalOffset { get; set; }

        public string Icon { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public PopupAction Action { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public PopupEntitlement Entitlement { get; set; }

        public string DescriptionAlternative { get; set; }
    }
}
