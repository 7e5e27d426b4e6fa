using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Shared.Contracts.AppSettings;

/// <summary>
/// Contract for a service providing access to a key value storage.
/// </summary>
public interface IKeyValueStorageService
{
    /// <summary>
    /// Reads the value stored under key as T.
    /// </summary>
    Task<T> GetValue<T>(string key, CancellationToken cancellationToken = default);
    /// <summary>
    /// SetValue and UpdateValue both take string values, so callers serialize other types
    /// themselves.
    /// </summary>
    Task SetValue(string key, string value, CancellationToken cancellationToken = default);
    Task UpdateValue(string key, string value, CancellationToken cancellationToken = default);
}
