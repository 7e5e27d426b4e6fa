/*
 * Reads, creates and deletes registry values under the current-user and local-machine hives
 * through an injected registry wrapper. Every method catches any exception and reports it as a
 * warning. Reads then return default, and writes and deletes simply return, so callers never see
 * registry failures. Reads also return default when the subkey or the value is missing, and
 * convert found values with Convert.ChangeType. Create methods set the value on a writable subkey,
 * creating that subkey first if it is absent. Each method disposes the hive and subkey it opens.
 */
using System;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.WindowsRegistry;
using IWindowsRegistryManager = EvriLix.Shared.Contracts.IWindowsRegistryManager;

namespace EvriLix.Shared;

internal class WindowsRegistryManager : IWindowsRegistryManager
{
    private readonly IExceptionHandler<WindowsRegistryManager> _exceptionHandler;
    private readonly IWindowsRegistryWrapper _registryWrapper;

    public WindowsRegistryManager(IExceptionHandler<WindowsRegistryManager> exceptionHandler, IWindowsRegistryWrapper registryWrapper)
    {
        _exceptionHandler = exceptionHandler;
        _registryWrapper = registryWrapper;
    }

    public T? GetCurrentUserRegistryValue<T>(string registryPath, string registryKey)
    {
        try
        {
            using var localMachineRegistryKey = _registryWrapper.GetCurrentUserRegistryKey();
            using var subKey = _registryWrapper.OpenSubKey(localMachineRegistryKey, registryPath);

            // A missing subkey is not an error; it yields default just like a missing value.
            if (subKey is null)
            {
                return default;
            }

            var value = _registryWrapper.GetValue(subKey, registryKey);
            if (value is null)
            {
                return default;
            }

            // Convert.ChangeType adapts the stored object to T. For example, a stored string "5"
            // read as int gives 5. A value that cannot be converted throws, which is caught below
            // and returns default.
            return (T?)Convert.ChangeType(value, typeof(T));
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsWarning(e);
            return default;
        }
    }

    public T? GetLocalMachineRegistryValue<T>(string registryPath, string registryKey)
    {
        try
        {
            using var localMachineRegistryKey = _registryWrapper.GetLocalMachineRegistryKey();
            using var subKey = _registryWrapper.OpenSubKey(localMachineRegistryKey, registryPath);

            if (subKey is null)
            {
                return default;
            }

            var value = _registryWrapper.GetValue(subKey, registryKey);
            if (value is null)
            {
                return default;
            }

            return (T?)Convert.ChangeType(value, typeof(T));
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsWarning(e);
            return default;
        }
    }

    public void DeleteCurrentUserRegistryValue(string registryPath, string registryKey)
    {
        try
        {
            using var localMachineRegistryKey = _registryWrapper.GetCurrentUserRegistryKey();
            using var subKey = _registryWrapper.OpenWritableSubKey(localMachineRegistryKey, registryPath);
            if (subKey is null)
            {
                return;
            }

            // The value is checked first, so a missing value returns quietly instead of reaching
            // DeleteValue.
            var value = _registryWrapper.GetValue(subKey, registryKey);
            if (value is null)
            {
                return;
            }

            _registryWrapper.DeleteValue(subKey, registryKey);
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsWarning(e);
        }
    }

    public void CreateCurrentUserRegistryValue(string registryPath, string registryKey, string registryValue)
    {
        try
        {
            using var localMachineRegistryKey = _registryWrapper.GetCurrentUserRegistryKey();
            using var subKey = _registryWrapper.OpenWritableSubKey(localMachineRegistryKey, registryPath);

            // If the path does not exist yet, the subkey is created and the value is written into
            // it. The new key is disposed when this branch returns.
            if (subKey is null)
            {
                using var newKey = _registryWrapper.CreateSubKey(localMachineRegistryKey, registryPath, true);
                _registryWrapper.SetValue(newKey, registryKey, registryValue);
                return;
            }

            _registryWrapper.SetValue(subKey, registryKey, registryValue);
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsWarning(e);
        }
    }

    /// <summary>
    /// This follows the same create-or-open pattern as the current-user version, but against the
    /// local-machine hive. Writing there usually needs elevated rights, and an access failure ends
    /// up as a warning rather than an exception.
    /// </summary>
    public void CreateLocalMachineRegistryValue(string registryPath, string registryKey, string registryValue)
    {
        try
        {
            using var localMachineRegistryKey = _registryWrapper.GetLocalMachineRegistryKey();
            using var subKey = _registryWrapper.OpenWritableSubKey(localMachineRegistryKey, registryPath);

            if (subKey is null)
            {
                using var newKey = _registryWrapper.CreateSubKey(localMachineRegistryKey, registryPath, true);
                _registryWrapper.SetValue(newKey, registryKey, registryValue);
                return;
            }

            _registryWrapper.SetValue(subKey, registryKey, registryValue);
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsWarning(e);
        }
    }
}
