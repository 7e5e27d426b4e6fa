using FeatureConfig.Core.Enums;
using System;

namespace FeatureConfig.Core.Model
{
    /// <summary>
    /// The running app as the settings' filters see it.
    /// </summary>
    public class AppEnvironment
    {
        public PlatformVersion PlatformVersion { get; set; }

        public ArchitectureType Architecture { get; set; }

        public ChannelType Channel { get; set; }

        public Version AppVersion { get; set; }
    }
}
