/*
 * Reads, deletes and writes named registry values under the current user and local machine hives,
 * making every registry call through the injected IWindowsRegistryWrapper. Each public method
 * opens the hive, then opens or creates the subkey, works on one value, and disposes both keys
 * through using. Every body runs inside a try whose catch hands the exception to HandleAsWarning,
 * so a failed read returns default just as a missing value does.
 */
using Microsoft.Win32;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.WindowsRegistry;

namespace EvriLix.Shared.Services.WindowsRegistry;

internal class WindowsRegistryManager : IWindowsRegistryManager
{
    private readonly IExceptionHandler<WindowsRegistryManager> _exceptionHandler;
    private readonly IWindowsRegistryWrapper _registryWrapper;

    public WindowsRegistryManager(IExceptionHandler<WindowsRegistryManager> exceptionHandler,
        IWindowsRegistryWrapper registryWrapper)
    {
        _exceptionHandler = exceptionHandler;
        _registryWrapper = registryWrapper;
    }

    /// <summary>
    /// Opens the subkey read-only. A missing subkey or value returns default, and a present value
    /// goes through Convert.ChangeType: a stored string "42" read as int gives 42, and a stored 1
    /// read as bool gives true. T is unconstrained, so for a value type T? is plain T, and a
    /// missing int value comes back as 0.
    /// </summary>
    public T? GetCurrentUserRegistryValue<T>(string registryPath, string registryKey)
    {
        try
        {
            using var hkcu = _registryWrapper.GetCurrentUserRegistryKey();
            using var path = _registryWrapper.OpenSubKey(hkcu, registryPath);

            if (path is null)
                return default;

            object? value = _registryWrapper.GetValue(path, registryKey);

            if (value is null)
                return default;

            // A value that cannot be converted, such as "abc" asked for as int, throws here and
            // ends in the catch, returning default.
            return (T)Convert.ChangeType(value, typeof(T));
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsWarning(e);
            return default;
        }
    }

    /// <summary>
    /// Same lookup as the current-user read, run against the local machine hive.
    /// </summary>
    public T? GetLocalMachineRegistryValue<T>(string registryPath, string registryKey)
    {
        try
        {
            using var hklm = _registryWrapper.GetLocalMachineRegistryKey();
            using var path = _registryWrapper.OpenSubKey(hklm, registryPath);

            if (path is null)
                return default;

            object? value = _registryWrapper.GetValue(path, registryKey);

            if (value is null)
                return default;

            return (T)Convert.ChangeType(value, typeof(T));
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
            using var hkcu = _registryWrapper.GetCurrentUserRegistryKey();
            using var path = _registryWrapper.OpenWritableSubKey(hkcu, registryPath);

            if (path is null)
                return;

            // RegistryKey.DeleteValue throws when the named value is absent, so checking first
            // turns a missing value into a silent no-op.
            if (_registryWrapper.GetValue(path, registryKey) is null)
                return;

            _registryWrapper.DeleteValue(path, registryKey);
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
            using var hkcu = _registryWrapper.GetCurrentUserRegistryKey();
            using var path = _registryWrapper.OpenWritableSubKey(hkcu, registryPath);

            // A missing subkey is created writable, along with any missing parents, before the
            // value is set; an existing subkey is reused. The string argument is stored as a
            // registry string value.
            if (path is null)
            {
                using RegistryKey newPath = _registryWrapper.CreateSubKey(hkcu, registryPath, true);

                _registryWrapper.SetValue(newPath, registryKey, registryValue);
            }
            else
            {
                _registryWrapper.SetValue(path, registryKey, registryValue);
            }
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsWarning(e);
        }
    }

    /// <summary>
    /// Mirrors the current-user write under the local machine hive, where writes usually need
    /// elevation; an access failure is handled by HandleAsWarning like any other error.
    /// </summary>
    public void CreateLocalMachineRegistryValue(string registryPath, string registryKey, string registryValue)
    {
        try
        {
            using var hklm = _registryWrapper.GetLocalMachineRegistryKey();
            using var path = _registryWrapper.OpenWritableSubKey(hklm, registryPath);

            if (path is null)
            {
                using RegistryKey newPath = _registryWrapper.CreateSubKey(hklm, registryPath, true);

                _registryWrapper.SetValue(newPath, registryKey, registryValue);
            }
            else
            {
                _registryWrapper.SetValue(path, registryKey, registryValue);
            }
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsWarning(e);
        }
    }
}
