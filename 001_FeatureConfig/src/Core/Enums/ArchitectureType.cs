using System.ComponentModel;

namespace FeatureConfig.Core.Enums
{
    /// <summary>
    /// The descriptions are the names a config's Architecture list uses; 0 is what an unknown name
    /// maps to.
    /// </summary>
    public enum ArchitectureType
    {
        Unknown = 0,
        [Description("x86")]
        X86 = 1,
        [Description("x64")]
        X64 = 2,
        [Description("arm64")]
        Arm64 = 3
    }
}
