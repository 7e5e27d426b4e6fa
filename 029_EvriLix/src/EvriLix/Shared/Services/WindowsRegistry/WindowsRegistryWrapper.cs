/*
 * Forwards each call one-to-one to the Microsoft.Win32 Registry roots and RegistryKey methods,
 * giving WindowsRegistryManager an interface to call instead of the static registry API.
 */
using Microsoft.Win32;
using EvriLix.Shared.Contracts.WindowsRegistry;

namespace EvriLix.Shared.Services.WindowsRegistry;

internal class WindowsRegistryWrapper : IWindowsRegistryWrapper
{
    public RegistryKey GetCurrentUserRegistryKey() => Registry.CurrentUser;

    public RegistryKey GetLocalMachineRegistryKey() => Registry.LocalMachine;

    /// <summary>
    /// RegistryKey.OpenSubKey opens the subkey read-only and returns null when it is missing; the
    /// writable variant below passes true.
    /// </summary>
    public RegistryKey? OpenSubKey(RegistryKey baseKey, string name) => baseKey.OpenSubKey(name);

    public RegistryKey? OpenWritableSubKey(RegistryKey baseKey, string name) => baseKey.OpenSubKey(name, true);

    public object? GetValue(RegistryKey baseKey, string name) => baseKey.GetValue(name);

    public void DeleteValue(RegistryKey baseKey, string name) => baseKey.DeleteValue(name);

    public void SetValue(RegistryKey baseKey, string name, object value) => baseKey.SetValue(name, value);

    public RegistryKey CreateSubKey(RegistryKey baseKey, string subKey, bool writable) => baseKey.CreateSubKey(subKey, writable);
}
