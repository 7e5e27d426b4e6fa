/*
 * Turns launching at Windows login on or off, and reports its state, by writing, deleting or
 * reading a single registry value.
 */
using System;
using EvriLix.Shared.Contracts;

namespace EvriLix.Shared;

/// <summary>
/// Controls start-with-Windows through the current user's Run registry key, under the value name
/// EvriLix.
/// </summary>
internal class AutoStartupManager : IAutoStartupManager
{
    private readonly IWindowsRegistryManager _windowsRegistryManager;

    public AutoStartupManager(IWindowsRegistryManager windowsRegistryManager)
    {
        _windowsRegistryManager = windowsRegistryManager;
    }

    public void EnableAutoRun()
    {
        _windowsRegistryManager.CreateCurrentUserRegistryValue("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", "EvriLix", GetExecutablePath());
    }

    public void DisableAutoRun()
    {
        _windowsRegistryManager.DeleteCurrentUserRegistryValue("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", "EvriLix");
    }

    public bool IsAutoRunEnabled()
    {
        string autorunValue = _windowsRegistryManager.GetCurrentUserRegistryValue<string>("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", "EvriLix");

        // Any data that is not blank counts as enabled, even a path to another executable. Null,
        // empty or whitespace-only data reads as disabled.
        return !string.IsNullOrWhiteSpace(autorunValue);
    }

    private static string GetExecutablePath()
    {
        string executableLocation = AppDomain.CurrentDomain.BaseDirectory + "EvriLix.exe";

        // The quotes keep a path with spaces as one command in the Run entry. BaseDirectory ends
        // with a separator, so the file name is appended directly.
        return '\"' + executableLocation + '\"';
    }
}
