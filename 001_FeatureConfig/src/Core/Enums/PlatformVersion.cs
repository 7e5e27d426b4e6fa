using System.ComponentModel;

namespace FeatureConfig.Core.Enums
{
    /// <summary>
    /// The descriptions are the names a config's Os list uses; 0 is what an unknown name maps to.
    /// </summary>
    public enum PlatformVersion
    {
        Unknown = 0,
        [Description("win10")]
        Windows10 = 1,
        [Description("win11")]
        Windows11 = 2
    }
}
