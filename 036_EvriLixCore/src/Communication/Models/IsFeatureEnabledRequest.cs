/*
 * Pairs a FeatureEnum value with a DefaultValue flag; with no JsonConstructor attribute, Json.NET
 * falls back to its single constructor.
 */
namespace EvriLix.Core.Communication.Models
{
    using Newtonsoft.Json;
    using EvriLix.Data.Enums;
    public class IsFeatureEnabledRequest
    {
        public FeatureEnum Feature { get; set; }

        public bool DefaultValue { get; set; }

        public IsFeatureEnabledRequest(FeatureEnum feature, bool defaultValue)
        {
            Feature = feature;
            DefaultValue = defaultValue;
        }
    }
}
