/*
 * Starts the service launcher executable found relative to the version folder, with elevation,
 * after checking its signature against CURRENT_CERT. StartPelmeVik resolves the path, validates
 * it, runs the launcher with "--start" and waits for it to finish. Any non-zero exit code is
 * treated as a launch failure.
 */
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.AppPath;
using EvriLix.Updater.Exceptions;
using EvriLix.Updater.Interfaces;
using MelranexSecurity.Validation.FileSigning;

namespace EvriLix.Updater.Services;
internal class UpdaterLauncherCommunicator : IUpdaterLauncherCommunicator
{
    /// <summary>
    /// Shell verb that requests an elevated run; it only takes effect because UseShellExecute is
    /// set to true.
    /// </summary>
    private const string ADMIN_VERB = "runas";
    private const string LAUNCHER_NAME = "PelmeVikServiceLauncher.exe";

    private readonly ILogger<UpdaterLauncherCommunicator> _logger;
    private readonly IProcessStartService _processStartService;
    private readonly IFileSigningValidator _fileSigningValidator;
    private readonly IAppPathResolver _appPathResolver;

    public UpdaterLauncherCommunicator(
        ILogger<UpdaterLauncherCommunicator> logger,
        IProcessStartService processStartService,
        IFileSigningValidator fileSigningValidator,
        IAppPathResolver appPathResolver
    )
    {
        _logger = logger;
        _processStartService = processStartService;
        _fileSigningValidator = fileSigningValidator;
        _appPathResolver = appPathResolver;
    }

    public void StartPelmeVik()
    {
        var lockerUpdaterHandlerPath = _appPathResolver.GetPathRelativeToVersionFolder(LAUNCHER_NAME);

        // An invalid signature only logs a warning and returns, so the caller sees no exception
        // and cannot tell this case from a successful launch.
        if (!_fileSigningValidator.IsValid(lockerUpdaterHandlerPath, CertificateConstants.CURRENT_CERT))
        {
            _logger.LogWarning($"Failed launching updater. Updater service launcher certificate is invalid.");
            return;
        }

        ProcessStartInfo startInfo = new ProcessStartInfo(lockerUpdaterHandlerPath, "--start")
        {
            UseShellExecute = true,
            Verb = ADMIN_VERB
        };

        // A null process throws UpdaterLaunchException without a code, while a non-zero exit code,
        // e.g. 1, throws it with that code.
        var process = _processStartService.StartProcess(startInfo) ?? throw new UpdaterLaunchException();
        process.WaitForExit();

        if (process.ExitCode != 0)
        {
            throw new UpdaterLaunchException(process.ExitCode);
        }

        _logger.LogInformation("Successfully launched PelmeVik through UpdaterLauncher");
    }
}
