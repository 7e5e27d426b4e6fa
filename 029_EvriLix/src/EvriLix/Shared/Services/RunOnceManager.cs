/*
 * RegisterExecutable builds a command line and writes it through the registry manager under the
 * current user's RunOnce key. RegisterExecutableNoThrow wraps it and turns any exception into a
 * warning instead of letting it propagate.
 */
using System.Diagnostics.CodeAnalysis;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.WindowsRegistry;

namespace EvriLix.Shared.Services;

/// <summary>
/// Manager to schedule app executable to run after user logs in. This operation is enforced by Windows registry.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "Tested by the impact of its consumers")]
internal class RunOnceManager(IExceptionHandler<RunOnceManager> exceptionHandler, IWindowsRegistryManager windowsRegistryManager)
    : IRunOnceManager
{
    private const string RUN_ONCE_REGISTRY_PATH = @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce";
    /// <summary>
    /// Every registration uses this one value name, and a key holds only one value per name, so
    /// this class has at most one entry under the key at a time.
    /// </summary>
    private const string DELAYED_UPDATE_REGISTRY_KEY_NAME = "EvriLix Update";

    public void RegisterExecutableNoThrow(string executablePath, string? arguments = null)
    {
        try
        {
            RegisterExecutable(executablePath, arguments);
        }
        catch (Exception e)
        {
            exceptionHandler.HandleAsWarning(e);
        }
    }

    public void RegisterExecutable(string executablePath, string? arguments = null)
    {
        // Quoting keeps a path with spaces as one token. For example, C:\Program Files\App\app.exe
        // with arguments --update becomes "C:\Program Files\App\app.exe" --update, while null or
        // whitespace-only arguments add nothing.
        var value = $"\"{executablePath}\"";

        if (!string.IsNullOrWhiteSpace(arguments))
        {
            value += " " + arguments;
        }

        windowsRegistryManager.CreateCurrentUserRegistryValue(RUN_ONCE_REGISTRY_PATH, DELAYED_UPDATE_REGISTRY_KEY_NAME, value);
    }
}
