/*
 * Tracks whether the internet is reachable and announces changes through MediatR. CheckConnection
 * asks the connectivity client; on the first failure after a success it publishes
 * InternetConnectionLost and starts a repeating timer. Each tick rechecks with a forced check, and
 * once the connection is back it stops the timer and publishes InternetConnectionRestored. The
 * shared _internetConnected flag limits each outage to a single lost message.
 */
using System;
using MediatR;
using EvriLix.Cloud.Contracts;
using EvriLix.Cloud.Messages;
using EvriLix.Data.Contracts;
using EvriLix.Data.Defaults;
using EvriLix.Logging.Interfaces;

namespace EvriLix.Cloud.Service {
    public class ConnectivityService : IConnectivityService {
        readonly IMediator _mediator;
        readonly IConnectivityClient _connectivityClient;
        System.Timers.Timer _connectionCheckTimer;
        readonly IMelranexLogger _logger;
        /// <summary>
        /// Starts true so that the first failed check after construction publishes a lost message.
        /// </summary>
        bool _internetConnected = true;

        public ConnectivityService(IMediator mediator, IConnectivityClient connectivityClient, IMelranexLogger logger) {
            _mediator = mediator;
            _connectivityClient = connectivityClient;
            _logger = logger;

            SetupTimer();
        }

        void SetupTimer() {
            _connectionCheckTimer = new System.Timers.Timer(Constants.ShortTimeoutTime.TotalMilliseconds);
            _connectionCheckTimer.Elapsed += TimerElapsed;
            _connectionCheckTimer.AutoReset = true;
            // The timer is created disabled, and only a failed CheckConnection switches it on.
            _connectionCheckTimer.Enabled = false;
        }

        /// <summary>
        /// Exceptions are caught here because an async void handler has no task to carry them, so
        /// unhandled ones would surface on the thread pool.
        /// </summary>
        async void TimerElapsed(object sender, System.Timers.ElapsedEventArgs e) {
            try {
                var isConnected = await CheckConnection(true);
                if (isConnected) {
                    _connectionCheckTimer.Enabled = false;
                    await _mediator.Publish(new InternetConnectionRestored());
                }
            } catch (Exception exception) {
                _logger.Error("Exception thrown during checking internet connection.", exception);
            }
        }

        public void DisposeTimer() {
            if (_connectionCheckTimer != null) {
                _connectionCheckTimer.Enabled = false;
                _connectionCheckTimer.Dispose();
                _connectionCheckTimer = null;
            }
        }

        /// <summary>
        /// A success resets _internetConnected, so a later failure publishes a new
        /// InternetConnectionLost.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> CheckConnection(bool forceCheck) {
            var isConnected = await _connectivityClient.IsInternetConnectionAvailable(forceCheck);
            if (isConnected) {
                _internetConnected = true;
                return true;
            }

            if (_internetConnected) {
                await _mediator.Publish(new InternetConnectionLost());
                _internetConnected = false;
            }

            // This runs on every failure, including one from a tick, so polling continues until a
            // check succeeds.
            _connectionCheckTimer.Enabled = true;
            return false;
        }
    }
}
