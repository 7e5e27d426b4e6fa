/*
 * Turns Windows autostart on or off for the current user through IWindowsRegistryManager, by
 * writing, deleting or reading the EvriLix value under the per-user Run key.
 */
using System;
using EvriLix.Shared.Contracts.AutoStartup;
using EvriLix.Shared.Contracts.WindowsRegistry;

namespace EvriLix.Shared.Services.AutoStartup;

internal class AutoStartupManager : IAutoStartupManager
{
    private readonly IWindowsRegistryManager _windowsRegistryManager;

    public AutoStartupManager(
        IWindowsRegistryManager windowsRegistryManager)
    {
        _windowsRegistryManager = windowsRegistryManager;
    }

    public void EnableAutoRun()
    {
        _windowsRegistryManager.CreateCurrentUserRegistryValue(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", "EvriLix", GetExecutablePath());
    }

    public void DisableAutoRun()
    {
        _windowsRegistryManager.DeleteCurrentUserRegistryValue(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", "EvriLix");
    }

    public bool IsAutoRunEnabled()
    {
        // Autostart counts as enabled when any non-blank string is stored; the value is not
        // compared with the current executable path.
        return !string.IsNullOrWhiteSpace(_windowsRegistryManager.GetCurrentUserRegistryValue<string>(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", "EvriLix"));
    }

    private static string GetExecutablePath()
    {
        // The executable path is stored within double quotes
        // to avoid breaking the path when it contains spaces
        return $"\"{AppDomain.CurrentDomain.BaseDirectory}EvriLix.exe\"";
    }
}
