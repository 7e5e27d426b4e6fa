/*
 * Keeps the installer path from AppUpdateShutdownRequestedMessage and uses it twice. When the
 * message arrives, it checks the file's signature and, if valid, registers the file with the
 * run-once manager to run with silent arguments. Later, LaunchInstaller, called from a toast
 * handler, checks the signature again, runs the installer and waits for it to exit.
 * LaunchInstaller throws if no shutdown message has arrived.
 */
using System.Diagnostics;
using MediatR;
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using Melranex.Common.Validation.FileSigning;

namespace EvriLix.Updater;

internal class InteractiveUpdateLauncher : INotificationHandler<AppUpdateShutdownRequestedMessage>,
                                           IInteractiveUpdateLauncher
{
    /// <summary>
    /// These two installer exit codes are treated as a user choice rather than a failure.
    /// LaunchInstaller throws for every other code, 0 included.
    /// </summary>
    private const int CANCELLED_DURING_INSTALLING_EXIT_CODE = 5;
    private const int DISAPPROVED_INSTALLATION_WIZARD_EXIT_CODE = 2;

    private readonly ILogger<InteractiveUpdateLauncher> _logger;
    private readonly IFileSigningValidator _fileSigningValidator;
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly IProcessStartService _processStartService;
    private readonly IRunOnceManager _runOnceManager;
    private readonly IUpdaterState _updaterState;
    private string? _exePath;

    public InteractiveUpdateLauncher(IFileSigningValidator fileSigningValidator, IFileOperationWrapper fileOperationWrapper, ILogger<InteractiveUpdateLauncher> logger, IProcessStartService processStartService, IRunOnceManager runOnceManager, IUpdaterState updaterState)
    {
        _processStartService = processStartService;
        _fileSigningValidator = fileSigningValidator;
        _fileOperationWrapper = fileOperationWrapper;
        _runOnceManager = runOnceManager;
        _updaterState = updaterState;
        _logger = logger;
    }

    public Task Handle(AppUpdateShutdownRequestedMessage notification, CancellationToken cancellationToken)
    {
        // The path is stored before validation, so even a path that fails here reaches
        // LaunchInstaller, which checks the signature again and throws for it.
        _exePath = notification.ExePath;

        try
        {
            using Stream _ = _fileOperationWrapper.OpenRead(_exePath);
            // A read stream stays open on the installer while its signature is checked. A failure
            // to open or check lands in the catch below, which only logs, so such failures do not
            // propagate to the publisher.
            if (!_fileSigningValidator.IsValid(_exePath, CertificateConstants.CURRENT_CERT))
            {
                _logger.LogError("Deferred update installer has an invalid signature. Not registering it for RunOnce.");
                return Task.CompletedTask;
            }

            _runOnceManager.RegisterExecutableNoThrow(_exePath, "/SILENT /VERYSILENT");
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to verify deferred update installer signature. Not registering it for RunOnce.");
        }

        return Task.CompletedTask;
    }

    public void LaunchInstaller()
    {
        _updaterState.SetOperation(UpdaterOperation.InteractiveLaunch);

        ArgumentNullException.ThrowIfNull(_exePath);

        using Stream _ = _fileOperationWrapper.OpenRead(_exePath);
        if (!_fileSigningValidator.IsValid(_exePath, CertificateConstants.CURRENT_CERT))
        {
            throw new InvalidFileSignatureException("Interactive update installer is invalid.");
        }
        ProcessStartInfo startInfo = new()
        {
            Arguments = "/SILENT /LAUNCHPOSTUPDATE=true",
            FileName = _exePath
        };

        // StartProcessOrThrow may still return null, which the next line turns into an
        // ArgumentNullException. WaitForExit then blocks the calling thread until the installer
        // ends.
        Process? process = _processStartService.StartProcessOrThrow(startInfo);

        ArgumentNullException.ThrowIfNull(process);
        process.WaitForExit();

        switch (process.ExitCode)
        {
            case DISAPPROVED_INSTALLATION_WIZARD_EXIT_CODE:
                _logger.LogInformation("User did not approve to start the interactive update.");
                return;
            case CANCELLED_DURING_INSTALLING_EXIT_CODE:
                _logger.LogInformation("User cancelled interactive update.");
                return;
        }

        throw new InteractiveUpdateException(process.ExitCode);
    }
}
