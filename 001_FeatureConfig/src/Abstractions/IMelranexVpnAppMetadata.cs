using System;

namespace FeatureConfig.Abstractions
{
    /// <summary>
    /// The app's channel name and version, from which the builder makes the app environment.
    /// </summary>
    public interface IMelranexVpnAppMetadata
    {
        Version AppVersion();

        string ChannelName();
    }
}
