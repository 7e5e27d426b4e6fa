/*
 * Forwards registry access through IWindowsRegistryWrapper to the Microsoft.Win32 Registry roots
 * and RegistryKey methods, adding no behaviour of its own.
 */
using Microsoft.Win32;
using EvriLix.Shared.Contracts.WindowsRegistry;

namespace EvriLix.Shared;

internal class WindowsRegistryWrapper : IWindowsRegistryWrapper
{
    public RegistryKey? GetCurrentUserRegistryKey()
    {
        return Registry.CurrentUser;
    }
    public RegistryKey? GetLocalMachineRegistryKey()
    {
        return Registry.LocalMachine;
    }
    public RegistryKey? OpenSubKey(RegistryKey baseKey, string name)
    {
        // The one-argument OpenSubKey opens the key read-only and returns null when the subkey is
        // missing.
        return baseKey.OpenSubKey(name);
    }
    public RegistryKey? OpenWritableSubKey(RegistryKey baseKey, string name)
    {
        // Passing true requests write access, which SetValue and DeleteValue need on the returned
        // key.
        return baseKey.OpenSubKey(name, true);
    }
    public object? GetValue(RegistryKey baseKey, string name)
    {
        return baseKey.GetValue(name);
    }
    public void DeleteValue(RegistryKey baseKey, string name)
    {
        // This overload of DeleteValue throws when no value with that name exists.
        baseKey.DeleteValue(name);
    }
    public void SetValue(RegistryKey baseKey, string name, object value)
    {
        baseKey.SetValue(name, value);
    }
    public RegistryKey CreateSubKey(RegistryKey baseKey, string subKey, bool writable)
    {
        // The null-forgiving operator only silences the nullable warning; a null from CreateSubKey
        // is passed on unchecked.
        return baseKey.CreateSubKey(subKey, writable)!;
    }
}
