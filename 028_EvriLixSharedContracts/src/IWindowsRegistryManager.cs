/*
 * Reads typed values from the current-user or local-machine registry, possibly null, and creates
 * string values in either hive.
 */
namespace EvriLix.Shared.Contracts;

public interface IWindowsRegistryManager
{
    public T? GetCurrentUserRegistryValue<T>(string registryPath, string registryKey);

    public T? GetLocalMachineRegistryValue<T>(string registryPath, string registryKey);

    /// <summary>
    /// Deletion is only offered for the current-user hive.
    /// </summary>
    public void DeleteCurrentUserRegistryValue(string registryPath, string registryKey);

    public void CreateCurrentUserRegistryValue(string registryPath, string registryKey, string registryValue);

    public void CreateLocalMachineRegistryValue(string registryPath, string registryKey, string registryValue);
}
