/*
 * Supplies feature-config files by downloading them over HTTP from a fixed base folder. Each file
 * name is resolved against that folder, and the response body is returned as raw bytes.
 */
using FeatureConfig.Abstractions;
using EvriLix.Shared;

namespace EvriLix.Core;

internal class FeatureConfigFileProvider : IFileProvider
{
    private const string FEATURE_CONFIG_RELATIVE_URI = "apps/windows/EvriLixEvolution/FeatureConfig/";

    private readonly DefaultHttpClient _httpClient;
    /// <summary>
    /// Because the relative part ends in a slash, a file name resolved against it lands inside this
    /// folder rather than replacing its last segment.
    /// </summary>
    private readonly Uri _baseUri = new Uri(new Uri("https://downloads.cdn.example/"), FEATURE_CONFIG_RELATIVE_URI);

    public FeatureConfigFileProvider(DefaultHttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public async Task<byte[]> GetAsync(string fileName, CancellationToken ct)
    {
        var uri = new Uri(_baseUri, fileName);
        var httpResponseMessage = await _httpClient.GetAsync(uri, ct);
        // A non-success status throws here, so the caller never receives an error body as file
        // content.
        httpResponseMessage.EnsureSuccessStatusCode();
        return await httpResponseMessage.Content.ReadAsByteArrayAsync(ct);
    }
}
