/*
 * Restarts the app by launching a new copy of its executable with the given arguments and then
 * killing the current process; if that throws, it exits instead. Restarts that follow an error are
 * counted in the settings repository and stop after five in a row. A one-shot timer started at
 * construction clears that count a minute later, so only restarts in quick succession add up. A
 * flag turns every request after the first into a no-op within one process.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using R3;

namespace EvriLix.Core;

// EvriLix.Application, a namespace of the app, would hide the WinForms application here.
using Application = System.Windows.Forms.Application;

internal sealed class AppRestarter : IAppRestarter
{
    /// <summary>
    /// Checked against the stored count before it is incremented. Stored counts 0 to 4 restart and
    /// 5 or more exit, so at most five error restarts happen in a row.
    /// </summary>
    private const int MAX_CYCLIC_RESTARTS = 5;
    private static readonly TimeSpan _resetTime = TimeSpan.FromMinutes(1);
    private readonly IAppSettingsRepository _settings;
    private readonly ILogger<AppRestarter> _logger;
    /// <summary>
    /// Set before the new process is launched and never cleared, so a second request returns early
    /// even after a first one that fell back to Exit.
    /// </summary>
    private bool _isRestarting;

    public AppRestarter(IAppSettingsRepository settings, ILogger<AppRestarter> logger)
    {
        _settings = settings;
        _logger = logger;

        // Fires once, one minute after construction.
        Observable
            .Timer(_resetTime)
            .SubscribeAwait(async (_, _) => await ResetRestartCount());
    }

    private async Task ResetRestartCount()
    {
        try
        {
            // Skips the write when the count cannot be read yet or is already zero.
            if (TryGetRestartCount(out var count) && count > 0)
                await _settings.ResetRestartCount();
        }
        catch (System.Exception ex)
        {
            _logger.LogWarning(ex, "Could not reset the restart counter");
        }
    }

    /// <summary>
    /// Turns the InvalidOperationException from GetRestartCount into a false result with count 0.
    /// Other exceptions reach the caller.
    /// </summary>
    private bool TryGetRestartCount(out int count)
    {
        try
        {
            count = _settings.GetRestartCount();
            return true;
        }
        catch (InvalidOperationException e)
        {
            _logger.LogInformation(e, "The cyclic-restart counter cannot be read yet");
            count = 0;
            return false;
        }
    }

    public void RequestRestart(params string[] args)
    {
        try
        {
            _logger.LogInformation("Restarting application");
            if (_isRestarting)
                return;

            _isRestarting = true;

            // The new process starts first and the current one is killed right away, so normal
            // shutdown is skipped. If either call throws, the catch exits the app instead.
            Process.Start(Application.ExecutablePath, args);
            Process.GetCurrentProcess().Kill();
        }
        catch (System.Exception e)
        {
            _logger.LogInformation(e, "Exception caught during restart, exiting");
            Application.Exit();
        }
    }

    public void RequestRestartPostError(params string[] args)
    {
        try
        {
            _logger.LogInformation("Restarting application");
            if (_isRestarting)
                return;

            _isRestarting = true;

            // Consecutive restarts after errors are capped so that a recurring error does not
            // end up in an endless restart loop.
            if (!TryGetRestartCount(out var restarts))
            {
                _logger.LogWarning(
                    "Not restarting: app settings never loaded, so cyclic restarts cannot be counted");
                Application.Exit();
                return;
            }

            _logger.LogInformation("Cyclic restarts: {CyclicRestartsCount}", restarts);

            if (restarts < MAX_CYCLIC_RESTARTS)
            {
                // The count is raised before launching, so the new process sees the higher value.
                _settings.IncrementRestartCount();
                Process.Start(Application.ExecutablePath, args);
                Process.GetCurrentProcess().Kill();
            }
            else
            {
                Application.Exit();
            }
        }
        catch (System.Exception e)
        {
            _logger.LogInformation(e, "Exception caught during restart, exiting");
            Application.Exit();
        }
    }
}
