/*
 * Stores string values under string keys and reads them back as a requested type, all
 * asynchronously and cancellable.
 */
namespace EvriLix.Shared.Contracts;

public interface IKeyValueStorageService
{
    Task<T?> GetValue<T>(string key, CancellationToken cancellationToken = default);

    Task SetValue(string key, string value, CancellationToken cancellationToken = default);

    Task UpdateValue(string key, string value, CancellationToken cancellationToken = default);
}
