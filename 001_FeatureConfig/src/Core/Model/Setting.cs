using FeatureConfig.Core.Enums;
using Newtonsoft.Json.Linq;

namespace FeatureConfig.Core.Model
{
    /// <summary>
    /// One candidate value of a feature with the filters that decide where it applies.
    /// </summary>
    public class Setting
    {
        public object Value { get; set; }

        public int Weight { get; set; }

        public PlatformVersion[] Os { get; set; }

        public ArchitectureType[] Architecture { get; set; }

        public ChannelType[] Channel { get; set; }

        public VersionComparator AppVersion { get; set; }

        public JObject? Additional { get; set; }
    }
}
