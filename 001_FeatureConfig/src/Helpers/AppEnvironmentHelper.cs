using FeatureConfig.Core.Enums;
using FeatureConfig.Core.Helpers;
using FeatureConfig.Core.Model;
using System;
using System.Runtime.InteropServices;

namespace FeatureConfig.Helpers
{
    public static class AppEnvironmentHelper
    {
        /// <summary>
        /// The channel is mapped through its description; the OS and architecture are those of the
        /// running machine.
        /// </summary>
        public static AppEnvironment CreateAppEnvironment(string channel, Version appVersion)
        {
            return new AppEnvironment
            {
                Channel = channel.GetEnumValueByDescription<ChannelType>(),
                AppVersion = appVersion,
                PlatformVersion = Environment.OSVersion.Version.Build >= Consts.Windows11ReleaseBuildVersion
                    ? PlatformVersion.Windows11
                    : PlatformVersion.Windows10,
                Architecture = RuntimeInformation.OSArchitecture switch
                {
                    Architecture.X86 => ArchitectureType.X86,
                    Architecture.X64 => ArchitectureType.X64,
                    Architecture.Arm64 => ArchitectureType.Arm64,
                    _ => ArchitectureType.Unknown
                }
            };
        }
    }
}
