/*
 * Downloads feature-config files as raw bytes from a fixed CDN folder; the registrar plugs it in
 * as the config's file provider.
 */
using FeatureConfig.Abstractions;
using EvriLix.Shared;

namespace EvriLix.Core.Services.FeatureConfig;

internal class FeatureConfigFileProvider : IFileProvider
{
    private const string FEATURE_CONFIG_RELATIVE_URI = "apps/windows/EvriLixEvolution/FeatureConfig/";

    private readonly DefaultHttpClient _httpClient;
    private readonly Uri _baseUri = new(new Uri("https://downloads.cdn.example/"), FEATURE_CONFIG_RELATIVE_URI);

    public FeatureConfigFileProvider(DefaultHttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public async Task<byte[]> GetAsync(string fileName, CancellationToken ct)
    {
        // Because the base path ends in a slash, EvriLix_PROD resolves inside FeatureConfig/
        // rather than replacing that segment.
        var uri = new Uri(_baseUri, fileName);
        var message = await _httpClient.GetAsync(uri, ct);
        message.EnsureSuccessStatusCode();

        return await message.Content.ReadAsByteArrayAsync(ct);
    }
}
