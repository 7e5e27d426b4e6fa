using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.AppSettings;
using R3;

namespace EvriLix.Core.Services;

/// <summary>
/// Restarts the app either on request or after an error. Restarts after errors are capped so that a
/// crash loop stops after MAX_CYCLIC_RESTARTS attempts.
/// </summary>
internal sealed class AppRestarter : IAppRestarter
{
    private const int MAX_CYCLIC_RESTARTS = 5;

    /// <summary>
    /// Once the app has run this long, the stored restart counter is cleared. So only restarts that
    /// follow each other within about a minute count toward the cap.
    /// </summary>
    private static readonly TimeSpan _resetTime = TimeSpan.FromMinutes(1);

    private readonly IAppSettingsRepository _settings;
    private readonly ILogger<AppRestarter> _logger;

    private bool _isRestarting;

    public AppRestarter(IAppSettingsRepository settings, ILogger<AppRestarter> logger)
    {
        _settings = settings;
        _logger = logger;

        // This is a one-shot timer that fires once, _resetTime after construction. A failure to
        // reset is only logged, so the counter keeps its old value until the next start.
        Observable.Timer(_resetTime).Subscribe(_ => {
            try
            {
                if (_settings.GetRestartCount() > 0)
                {
                    _settings.ResetRestartCount();
                }
            }
            catch (Exception e)
            {
                _logger.LogWarning(e, "Could not reset restart counter");
            }
        });
    }

    public void RequestRestart(params string[] args)
    {
        try
        {
            _logger.LogInformation("Restarting application");

            // This guard stops a second call from starting a second process while the first
            // restart is still under way.
            if (_isRestarting)
            {
                return;
            }

            _isRestarting = true;

            // start the updated version of the program
            Process.Start(Application.ExecutablePath, args);

            // we had to completely decouple update process from main window,
            // so we could not use Application.Current.Shutdown() as it will not exit
            // process that is already running
            Process.GetCurrentProcess().Kill();
        }
        catch (Exception e)
        {
            _logger.LogInformation(e, "Exception caught during restart, exiting");
            // If starting or killing the process throws, the app exits without being relaunched.
            Application.Exit();
        }
    }

    public void RequestRestartPostError(params string[] args)
    {
        try
        {
            _logger.LogInformation("Restarting application");

            if (_isRestarting)
            {
                return;
            }

            _isRestarting = true;

            // The count lives in app settings, so it survives across processes. This is what lets
            // consecutive crashes be counted at all.
            var cyclicRestartsCount = _settings.GetRestartCount();
            _logger.LogInformation("Cyclic restarts: {CyclicRestartsCount}", cyclicRestartsCount);

            // Example: with a cap of 5, launches with stored counts 0 to 4 relaunch. At count 5
            // the app only exits, and nothing resets the count in that process.
            if (cyclicRestartsCount < MAX_CYCLIC_RESTARTS)
            {
                // The count is incremented before the new process starts. The child therefore sees
                // the updated count even if it crashes right away.
                _settings.IncrementRestartCount();

                // start the updated version of the program
                Process.Start(Application.ExecutablePath, args);

                // we had to completely decouple update process from main window,
                // so we could not use Application.Current.Shutdown() as it will not exit
                // process that is already running
                Process.GetCurrentProcess().Kill();
            }
            else
            {
                Application.Exit();
            }
        }
        catch (Exception e)
        {
            _logger.LogInformation(e, "Exception caught during restart, exiting");
            Application.Exit();
        }
    }
}
