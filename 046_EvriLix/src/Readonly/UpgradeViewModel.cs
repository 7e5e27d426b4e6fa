/*
 * Runs the freemium upgrade popup: Upgrade opens the upgrade page, and Check or Close then asks
 * the server whether the account has been upgraded. A confirmed upgrade is announced with
 * RemoveFreemiumStatusMessage on the event aggregator before the screen closes. OnActivateAsync
 * resets the error text and the flag that Upgrade sets, so each opening of the popup starts clean.
 * Check reports its outcome to analytics and shows warnings, while Close checks silently and only
 * when Upgrade was used during this activation.
 */
namespace EvriLix.Readonly
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using Caliburn.Micro;

    using EvriLix.Application.Abstract;
    using EvriLix.Data.Client.Contracts.Windows;
    using EvriLix.Core.Analytics;
    using EvriLix.Core.Analytics.Enums;
    using EvriLix.Core.Exception;
    using EvriLix.Core.Upgrade;
    using EvriLix.Data.Languages;
    using EvriLix.Logging;
    using EvriLix.Logging.Interfaces;
    using EvriLix.Services.PlanUpgradeService;
    using EvriLix.SystemBase.Utils;

    [AppScope(Scope.Transient)]
    public class UpgradeViewModel : Screen
    {
        private readonly IApiUpgrader _upgrader;
        private readonly IMessageDialogService _messageDialogService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IPlanUpgradeService _planUpgradeService;
        private readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();
        /// <summary>
        /// Holds the last warning text shown by Check; an empty value is what the analytics event
        /// in Check reports as success.
        /// </summary>
        private string _error;
        private bool _isBusy;
        /// <summary>
        /// Set by Upgrade and cleared on activation; Close only contacts the server when this is
        /// true.
        /// </summary>
        private bool _triedGoingPremium;
        public override string DisplayName { get; set; } = string.Empty;

        public bool IsBusy
        {
            get => _isBusy;
            set => Set(ref _isBusy, value);
        }

        public UpgradeViewModel(IApiUpgrader upgrader, IEventAggregator eventAggregator, IMessageDialogService messageDialogService, IPlanUpgradeService planUpgradeService)
        {
            _upgrader = upgrader;
            _eventAggregator = eventAggregator;
            _messageDialogService = messageDialogService;
            _planUpgradeService = planUpgradeService;
        }

        public void Upgrade()
        {
            // IsBusy brackets a synchronous call with no await, so the flag is back to false as
            // soon as the page request returns.
            IsBusy = true;
            _triedGoingPremium = true;

            _planUpgradeService.OpenFreemiumUpgradePage();

            IsBusy = false;
        }

        /// <summary>
        /// Check is async void, so the failures it expects are caught here; the token cancels the
        /// server call after 15 seconds, which surfaces as OperationCanceledException.
        /// </summary>
        public async void Check()
        {
            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(15)))
            {
                try
                {
                    if (await _upgrader.CheckIfUpgraded(cts.Token))
                    {
                        _eventAggregator.PublishOnUIThread(new RemoveFreemiumStatusMessage());

                        // Close this screen once the upgrade is confirmed
                        await TryCloseAsync();
                    }
                    else
                    {
                        // A false answer means the server does not yet see the upgrade; the
                        // warning text also becomes the analytics label below.
                        _error = Strings.PaymentNotReceived;
                        _messageDialogService.ShowWarningMessage(_error, Strings.EvriLixTitle);
                    }
                }
                catch (OperationCanceledException)
                {
                    _logger.Error(Strings.TimedOutWhileCheckingUserStatus);
                    _error = Strings.OperationTimedOut;
                    _messageDialogService.ShowWarningMessage(_error, Strings.EvriLixTitle);
                }
                catch (LockerCoreException e)
                {
                    _logger.Error("Failed checking user status", e);
                    _error = e.Message;
                    _messageDialogService.ShowWarningMessage(_error, Strings.EvriLixTitle);
                }
                finally
                {
                    // Runs on every path, including both catch branches: the label is "Success"
                    // when _error is empty, otherwise the warning text, e.g. the timed-out message
                    // after a cancellation.
                    AnalyticsTriggers.FireEvent(
                        AnalyticsCategory.Freemium,
                        AnalyticsAction.AfterServerCheck,
                        string.IsNullOrEmpty(_error)
                        ? "Success"
                        : _error);
                }
            }
        }

        protected override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.Freemium, AnalyticsAction.FreemiumPopupOpened);
            _error = string.Empty;

            var activated = base.OnActivateAsync(cancellationToken);

            // Reset on each activation so a premium attempt from an earlier opening does not make
            // Close contact the server.
            _triedGoingPremium = false;
            return activated;
        }

        /// <summary>
        /// Closes the popup; if Upgrade ran during this activation it first makes one silent check
        /// with a 15-second timeout, publishing RemoveFreemiumStatusMessage on success.
        /// </summary>
        public async void Close()
        {
            if (!_triedGoingPremium)
            {
                await TryCloseAsync();
                return;
            }

            try
            {
                using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(15)))
                {
                    if (await _upgrader.CheckIfUpgraded(cts.Token))
                    {
                        _eventAggregator.PublishOnUIThread(new RemoveFreemiumStatusMessage());
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including the timeout, is only logged, so the popup still closes
                // below.
                _logger.Error("Failed checking user status", e);
            }

            await TryCloseAsync();
        }
    }
}
