/*
 * Starts the elevated service launcher when the update service's pipe cannot be found. A
 * process-wide flag lets only the first call go ahead; every later call throws
 * UpdaterStartSkippedException. The launcher's signature is checked before it runs. It is then
 * started through the shell with the "runas" verb, and the call blocks until the launcher exits.
 * Each outcome is written to IUpdaterState and is either returned quietly or raised as an
 * exception for InitializeSession to handle.
 */
using System;
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using Melranex.Common.Validation.FileSigning;
using System.Diagnostics;
using System.ComponentModel;
using System.Threading;

namespace EvriLix.Updater;

internal class UpdaterLauncherCommunicator : IUpdaterLauncherCommunicator
{
    private const string ADMIN_VERB = "runas";
    private const string LAUNCHER_NAME = "PelmeVikServiceLauncher.exe";
    // Win32 error raised by ShellExecute when the user refuses the UAC elevation prompt.
    private const int ELEVATION_DECLINED = 1223;

    private readonly ILogger<UpdaterLauncherCommunicator> _logger;
    private readonly IProcessStartService _processStartService;
    private readonly IFileSigningValidator _fileSigningValidator;
    private readonly IAppPathResolver _appPathResolver;
    private readonly IUpdaterState _updaterState;
    // The launcher UAC prompt is fired at most once per app session no matter how many concurrent callers race
    private int _startAttempted;

    public UpdaterLauncherCommunicator(
        ILogger<UpdaterLauncherCommunicator> logger,
        IProcessStartService processStartService,
        IFileSigningValidator fileSigningValidator,
        IAppPathResolver appPathResolver,
        IUpdaterState updaterState)
    {
        _logger = logger;
        _processStartService = processStartService;
        _fileSigningValidator = fileSigningValidator;
        _appPathResolver = appPathResolver;
        _updaterState = updaterState;
    }

    public void StartPelmeVik()
    {
        // Exchange sets the flag and returns the previous value in one atomic step, so of any
        // number of racing callers exactly one sees 0. The flag is set before any check, so even a
        // run that fails the signature check or is declined uses up the single attempt.
        if (Interlocked.Exchange(ref _startAttempted, 1) == 1)
        {
            throw new UpdaterStartSkippedException(
                "PelmeVik start was already attempted this session, not asking again.");
        }

        string launcherPath = _appPathResolver.GetPathRelativeToVersionFolder(LAUNCHER_NAME);

        // A failed signature check returns without throwing. InitializeSession then looks up the
        // pipe again, finds it missing and throws PipeMissingException.
        if (!_fileSigningValidator.IsValid(launcherPath, CertificateConstants.CURRENT_CERT))
        {
            _updaterState.SetElevationOutcome("not attempted, launcher signature invalid");
            _logger.LogWarning(
                "Failed launching updater. Updater service launcher certificate is invalid.");
            return;
        }

        // The Verb is only honoured when UseShellExecute is true, and that is what triggers the
        // UAC prompt.
        ProcessStartInfo processInfo = new(launcherPath, "--start")
        {
            UseShellExecute = true,
            Verb = ADMIN_VERB
        };

        // The user may decline the UAC prompt, surface that as a distinct skip
        Process process;
        try
        {
            // A null process from the start service is turned into UpdaterLaunchException. That
            // exception falls into the general catch below, which records "failed to start" and
            // rethrows.
            process = _processStartService.StartProcessOrThrow(processInfo) ?? throw new UpdaterLaunchException();
        }
        catch (Win32Exception ex) when (ex.NativeErrorCode == ELEVATION_DECLINED)
        {
            _updaterState.SetElevationOutcome("declined by user");
            throw new UpdaterStartSkippedException(
                "User declined the elevation prompt to start PelmeVik.");
        }
        catch (Exception)
        {
            _updaterState.SetElevationOutcome("failed to start");
            throw;
        }

        // This blocks the calling thread until the launcher exits, because its exit code decides
        // success.
        process.WaitForExit();

        // A zero exit code is the only one treated as granted; any other code is stored in the
        // state and thrown.
        if (process.ExitCode != 0)
        {
            _updaterState.SetElevationOutcome($"launcher exit code {process.ExitCode}");
            throw new UpdaterLaunchException(process.ExitCode);
        }

        _updaterState.SetElevationOutcome("granted");
        _logger.LogInformation("Successfully launched PelmeVik through UpdaterLauncher");
    }
}
