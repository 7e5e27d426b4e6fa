/*
 * Forwards serialization calls unchanged to System.Text.Json.JsonSerializer, and a single class
 * satisfies both IJsonSerializerWrapper interfaces from the two namespaces. Null options use the
 * library defaults. The async methods return the library's tasks directly, so cancellation and
 * exceptions surface from those tasks.
 */
using System.Text.Json;
using EvriLix.Shared.Contracts.Wrappers.Json;

namespace EvriLix.Shared.Services.Wrappers.Json;

public class JsonSerializerWrapper : IJsonSerializerWrapper, EvriLix.Shared.Contracts.IJsonSerializerWrapper
{
    public Task SerializeAsync<
        T
    >(
        Stream utf8Json,
        T value,
        JsonSerializerOptions? options = null,
        CancellationToken cancellationToken = default
    )
    {
        return JsonSerializer.SerializeAsync(utf8Json, value, options, cancellationToken);
    }

    public string Serialize(object value, Type inputType, JsonSerializerOptions? options = null)
    {
        return JsonSerializer.Serialize(value, inputType, options);
    }

    public ValueTask<T?> DeserializeAsync<
        T
    >(
        Stream utf8Json,
        JsonSerializerOptions? options = null,
        CancellationToken cancellationToken = default
    )
    {
        return JsonSerializer.DeserializeAsync<T>(utf8Json, options, cancellationToken);
    }
}
