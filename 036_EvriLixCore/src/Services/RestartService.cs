/*
 * Restarts the running application when a restart notification arrives through MediatR, capping
 * back-to-back restarts with a counter kept in the app settings. Handle passes the message's
 * arguments to Restart, which either launches a fresh copy of the executable and kills this
 * process, or exits when the cap is reached. A one-minute timer started at construction clears the
 * counter, so a process that stays up that long starts the count over.
 */
using System;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.AppSettings;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Messages;
using static System.Diagnostics.Process;
using static System.Windows.Forms.Application;

namespace EvriLix.Core.Services {
    internal sealed class RestartService : IDisposable, INotificationHandler<RestartRequestedMessage> {
        private const int MAX_CYCLIC_RESTARTS = 5;

        private readonly IDisposable _subscription;
        private bool _isRestarting;

        private static readonly TimeSpan _resetTime = TimeSpan.FromMinutes(1);

        private readonly EvriLix.Shared.Contracts.IAppSettingsRepository _settings;
        private readonly ILogger<RestartService> _logger;

        public RestartService(
            EvriLix.Shared.Contracts.IAppSettingsRepository settings,
            ILogger<RestartService> logger
        ) {
            _settings = settings;
            _logger = logger;

            // Fires once, a minute after construction; a failed reset is only logged, leaving the
            // count as it was. Dispose cancels it if still pending.
            _subscription = Observable.Timer(_resetTime)
                .Subscribe(_ => {
                    try {
                        if (_settings.GetRestartCount() > 0) {
                            _settings.ResetRestartCount();
                        }
                    } catch (System.Exception e) {
                        _logger.LogWarning(e, "Could not reset restart counter");
                    }
                });
        }

        private void Restart(string[] arguments) {
            try {
                _logger.LogInformation("Restarting application");

                // Ignores further requests once a restart has begun; the log line above still runs
                // for each.
                if (_isRestarting) {
                    return;
                }

                _isRestarting = true;

                int cyclicRestartsCount = _settings.GetRestartCount();

                _logger.LogInformation("Cyclic restarts: {CyclicRestartsCount}", cyclicRestartsCount);

                // Counts 0 to 4 restart and raise the stored count to 1 to 5; at 5 the app exits
                // instead.
                if (cyclicRestartsCount < MAX_CYCLIC_RESTARTS) {
                    _settings.IncrementRestartCount();

                    // The new process is started first, because Kill ends this one at once,
                    // skipping normal shutdown.
                    Start(ExecutablePath, arguments);
                    GetCurrentProcess().Kill();
                } else {
                    Exit();
                }
            } catch (System.Exception e) {
                // Any failure, including one from Start, falls back to exiting rather than
                // continuing.
                _logger.LogInformation(e, "Exception caught during restart, exiting");
                Exit();
            }
        }

        public Task Handle(RestartRequestedMessage notification, CancellationToken cancellationToken) {
            Restart(notification.Args);

            return Task.CompletedTask;
        }


        public void Dispose() {
            _subscription.Dispose();
        }
    }
}
