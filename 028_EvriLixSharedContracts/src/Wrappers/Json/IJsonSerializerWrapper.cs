/*
 * Puts JSON serialization behind an interface so callers can substitute it, offering async UTF-8
 * stream serialization and deserialization plus string serialization for a Type known only at
 * runtime.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Shared.Contracts.Wrappers.Json;

public interface IJsonSerializerWrapper
{
    Task SerializeAsync<T>(Stream utf8Json, T value, JsonSerializerOptions? options = null,
        CancellationToken cancellationToken = default);
    string Serialize(object value, Type inputType, JsonSerializerOptions? options = null);
    /// <summary>
    /// The nullable result lets deserialization yield no value.
    /// </summary>
    ValueTask<T?> DeserializeAsync<T>(Stream utf8Json, JsonSerializerOptions? options = null,
        CancellationToken cancellationToken = default);
}
