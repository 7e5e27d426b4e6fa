/*
 * Holds a fixed channel name and app version, and returns them unchanged to the feature-config
 * library through the metadata interface it implements.
 */
using FeatureConfig.Abstractions;

namespace EvriLix.Core;

public class FeatureConfigMetadata : IMelranexVpnAppMetadata
{
    private readonly Version _appVersion;
    private readonly string _channelName;

    public FeatureConfigMetadata(string channelName, Version appVersion)
    {
        _appVersion = appVersion;
        _channelName = channelName;
    }

    public Version AppVersion()
    {
        return _appVersion;
    }

    public string ChannelName()
    {
        return _channelName;
    }
}
