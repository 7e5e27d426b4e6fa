/*
 * Checks an update installer's signature against CertificateConstants.CURRENT_CERT. If the check
 * passes, the installer is either registered to run silently through the RunOnce manager or
 * started in the foreground. Handle receives the installer path from an
 * AppUpdateShutdownRequestedMessage, stores it in _exePath and registers it. LaunchInstaller later
 * reuses that stored path, so Handle must have run first. In both paths a read handle on the file
 * stays open across the signature check and the registration or launch.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.Updater;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Data;
using MelranexSecurity.Validation.FileSigning;

namespace EvriLix.Updater.Services;
internal class InteractiveUpdateLauncher : INotificationHandler<AppUpdateShutdownRequestedMessage>, IInteractiveUpdateLauncher
{
    /// <summary>
    /// Exit codes the installer returns when the user backs out; LaunchInstaller treats both as
    /// normal endings rather than failures.
    /// </summary>
    private const int CANCELLED_DURING_INSTALLING_EXIT_CODE = 5;
    private const int DISAPPROVED_INSTALLATION_WIZARD_EXIT_CODE = 2;

    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly IFileSigningValidator _fileSigningValidator;
    private readonly ILogger<InteractiveUpdateLauncher> _logger;
    private readonly IProcessStartService _processStartService;
    private readonly IRunOnceManager _runOnceManager;

    /// <summary>
    /// Written only by Handle and read by LaunchInstaller; it stays null until a shutdown message
    /// arrives, and each later message overwrites it.
    /// </summary>
    private string? _exePath;

    public InteractiveUpdateLauncher(
        IFileSigningValidator fileSigningValidator,
        IFileOperationWrapper fileOperationWrapper,
        ILogger<InteractiveUpdateLauncher> logger,
        IProcessStartService processStartService,
        IRunOnceManager runOnceManager
    )
    {
        _processStartService = processStartService;
        _fileSigningValidator = fileSigningValidator;
        _fileOperationWrapper = fileOperationWrapper;
        _runOnceManager = runOnceManager;
        _logger = logger;
    }

    public Task Handle(AppUpdateShutdownRequestedMessage notification, CancellationToken cancellationToken)
    {
        // The path is stored before validation, so it is kept even when the signature check fails
        // or throws.
        _exePath = notification.ExePath;

        // Any exception from opening, validating or registering is logged and swallowed, so this
        // handler never fails the MediatR publish.
        try
        {
            using (_fileOperationWrapper.OpenRead(_exePath))
            {
                var isSignatureValid = _fileSigningValidator.IsValid(_exePath, CertificateConstants.CURRENT_CERT);

                if (!isSignatureValid)
                {
                    _logger.LogError($"Deferred update installer has an invalid signature. Not registering it for RunOnce.");
                    return Task.CompletedTask;
                }

                _runOnceManager.RegisterExecutableNoThrow(_exePath, "/SILENT /VERYSILENT");
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to verify deferred update installer signature. Not registering it for RunOnce.");
        }

        return Task.CompletedTask;
    }

    public void LaunchInstaller()
    {
        // Throws when Handle has not yet supplied a path.
        ArgumentNullException.ThrowIfNull(_exePath);

        using (_fileOperationWrapper.OpenRead(_exePath))
        {
            var isSignatureValid = _fileSigningValidator.IsValid(_exePath, CertificateConstants.CURRENT_CERT);

            // Unlike Handle, a bad signature here is raised to the caller instead of only being
            // logged.
            if (!isSignatureValid)
            {
                throw new InvalidFileSignatureException("Interactive update installer is invalid.");
            }

            var processStartInfo = new ProcessStartInfo
            {
                Arguments = "/SILENT /LAUNCHPOSTUPDATE=true",
                FileName = _exePath,
            };

            // A null process throws, and the call blocks until the installer exits so its exit
            // code can be read.
            var process = _processStartService.StartProcess(processStartInfo);
            ArgumentNullException.ThrowIfNull(process);
            process.WaitForExit();

            switch (process.ExitCode)
            {
                case CANCELLED_DURING_INSTALLING_EXIT_CODE:
                    _logger.LogInformation($"User cancelled interactive update.");
                    return;
                case DISAPPROVED_INSTALLATION_WIZARD_EXIT_CODE:
                    _logger.LogInformation($"User did not approve to start the interactive update.");
                    return;
            }

            // Reached for any exit code other than the two user-cancel codes, including 0.
            throw new InteractiveUpdateException(process.ExitCode);
        }
    }
}
