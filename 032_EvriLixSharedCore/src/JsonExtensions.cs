using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Shared.Core;

/// <summary>
/// JSON (System.Text.Json) to and from objects; without options the serializer's defaults apply.
/// </summary>
public static class JsonExtensions
{
    public static async Task<T?> FromJsonToObject<T>(this HttpContent content, JsonSerializerOptions? options = null, CancellationToken cancellationToken = default)
    {
        return await content.ReadFromJsonAsync<T>(options, cancellationToken);
    }

    public static async Task<T?> FromJsonToObject<T>(this byte[] json, JsonSerializerOptions? options = null, CancellationToken cancellationToken = default)
    {
        using var stream = new MemoryStream(json, writable: false);
        return await JsonSerializer.DeserializeAsync<T>(stream, options, cancellationToken);
    }

    public static async Task<string> FromObjectToJson<T>(this T value, JsonSerializerOptions? jsonSerializerOptions = null, CancellationToken cancellationToken = default)
    {
        using var stream = new MemoryStream();
        await JsonSerializer.SerializeAsync(stream, value, jsonSerializerOptions, cancellationToken);
        stream.Position = 0;
        using var reader = new StreamReader(stream);
        return await reader.ReadToEndAsync(cancellationToken);
    }
}
