/*
 * Schedules an executable to run once at the current user's next logon by writing a value under
 * the current user's RunOnce key. RegisterExecutableNoThrow wraps RegisterExecutable and reports
 * any exception as a warning. Every call writes the same value name, so a later registration
 * replaces an earlier one.
 */
using System;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.Shared;

internal class RunOnceManager : IRunOnceManager
{
    private const string RUN_ONCE_REGISTRY_PATH = @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce";
    private const string DELAYED_UPDATE_REGISTRY_KEY_NAME = "EvriLix Update";

    private readonly IExceptionHandler<RunOnceManager> _exceptionHandler;
    private readonly IWindowsRegistryManager _windowsRegistryManager;

    public RunOnceManager(IExceptionHandler<RunOnceManager> exceptionHandler, IWindowsRegistryManager windowsRegistryManager)
    {
        _windowsRegistryManager = windowsRegistryManager;
        _exceptionHandler = exceptionHandler;
    }

    public void RegisterExecutableNoThrow(string executablePath, string? arguments = null)
    {
        try
        {
            RegisterExecutable(executablePath, arguments);
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsWarning(ex);
        }
    }

    public void RegisterExecutable(string executablePath, string? arguments = null)
    {
        // The path is quoted so that spaces in it stay separate from the arguments. For example, a
        // path of C:\App\x.exe with arguments -u gives "C:\App\x.exe" -u, with the quotes stored
        // in the value.
        var registryValue = $"\"{executablePath}\"";

        // Arguments that are null, empty or whitespace-only are dropped, leaving just the quoted
        // path.
        if (!string.IsNullOrWhiteSpace(arguments))
        {
            registryValue += $" {arguments}";
        }

        _windowsRegistryManager.CreateCurrentUserRegistryValue(RUN_ONCE_REGISTRY_PATH, DELAYED_UPDATE_REGISTRY_KEY_NAME, registryValue);
    }
}
