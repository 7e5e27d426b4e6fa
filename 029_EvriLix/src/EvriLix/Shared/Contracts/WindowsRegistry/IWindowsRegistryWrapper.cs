/*
 * Puts Microsoft.Win32 registry access behind an interface: it returns current-user and
 * local-machine root keys, opens plain or writable subkeys, creates subkeys, and gets, sets or
 * deletes named values.
 */
using Microsoft.Win32;

namespace EvriLix.Shared.Contracts.WindowsRegistry;

internal interface IWindowsRegistryWrapper
{
    RegistryKey GetCurrentUserRegistryKey();

    RegistryKey GetLocalMachineRegistryKey();

    RegistryKey OpenSubKey(RegistryKey baseKey, string name);

    /// <summary>
    /// The nullable return type lets this yield null, so callers must handle an absent value.
    /// </summary>
    object? GetValue(RegistryKey baseKey, string name);

    void DeleteValue(RegistryKey baseKey, string name);

    void SetValue(RegistryKey baseKey, string name, object value);

    RegistryKey OpenWritableSubKey(RegistryKey baseKey, string name);

    RegistryKey CreateSubKey(RegistryKey baseKey, string subKey, bool writable);
}
