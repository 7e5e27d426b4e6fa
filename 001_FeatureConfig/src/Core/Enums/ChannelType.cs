using System.ComponentModel;

namespace FeatureConfig.Core.Enums
{
    /// <summary>
    /// The descriptions are the channel names the app reports and a config's Channel list uses; 0
    /// is what an unknown name maps to.
    /// </summary>
    public enum ChannelType
    {
        Unknown = 0,
        [Description("default")]
        Default = 1
    }
}
