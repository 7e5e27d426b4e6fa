/*
 * Reads typed values as nullable T from current-user or local-machine registry paths, and writes
 * string values to either hive. Deletion exists only for current-user values.
 */
namespace EvriLix.Shared.Contracts.WindowsRegistry;

public interface IWindowsRegistryManager
{
    T? GetCurrentUserRegistryValue<T>(string registryPath, string registryKey);

    T? GetLocalMachineRegistryValue<T>(string registryPath, string registryKey);

    void DeleteCurrentUserRegistryValue(string registryPath, string registryKey);

    void CreateCurrentUserRegistryValue(string registryPath, string registryKey, string registryValue);

    void CreateLocalMachineRegistryValue(string registryPath, string registryKey, string registryValue);
}
