/*
 * Returns a channel name and app version fixed at construction; the registrar passes channel
 * "default" and the core settings version.
 */
using FeatureConfig.Abstractions;

namespace EvriLix.Core.Services.FeatureConfig;

public class FeatureConfigMetadata : IMelranexVpnAppMetadata
{
    private readonly Version _appVersion;
    private readonly string _channelName;

    public FeatureConfigMetadata(string channelName, Version appVersion)
    {
        _appVersion = appVersion;
        _channelName = channelName;
    }

    public Version AppVersion() => _appVersion;
    public string ChannelName() => _channelName;
}
