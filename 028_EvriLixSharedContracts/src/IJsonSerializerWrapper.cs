/*
 * Wraps System.Text.Json serialization behind an interface: asynchronous writing to and reading
 * from UTF-8 streams, and synchronous serialization of an object of a given type to a string.
 */
using System.Text.Json;

namespace EvriLix.Shared.Contracts;

public interface IJsonSerializerWrapper
{
    Task SerializeAsync<T>(Stream utf8Json,
                                 T value,
                                 JsonSerializerOptions? options = default,
                                 CancellationToken cancellationToken = default);

    string Serialize(object value, Type inputType, JsonSerializerOptions? options = null);

    /// <summary>
    /// The result is nullable, so callers must handle null.
    /// </summary>
    ValueTask<T?> DeserializeAsync<T>(Stream utf8Json,
                                      JsonSerializerOptions? options = default,
                                      CancellationToken cancellationToken = default);
}
