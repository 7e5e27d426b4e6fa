/*
 * Drives the login screen. Login and CreateAccount share one authorization flow: it marks the
 * matching button busy and records an analytics attempt. It then asks the authentication service
 * to authenticate and requests that the app be minimized. Last, it either shows an error or waits
 * before clearing the busy state. Busy flags can also be set from outside through
 * TokenCheckChanged, and errors through UserAuthenticationErrorMessage. Activation and
 * deactivation both clear the error and busy state. Activation also calls Unauthenticate on the
 * cleanup service and clears the header bar actions.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Core.Contracts.Authentication;
using EvriLix.Core.Functional;
using EvriLix.Core.Topics.Auth;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Contracts.Cleanup;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.Onboarding.Login.Messages;
using EvriLix.Shell;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Onboarding.Login.ViewModels
{
    [AppScope(Scope.Vl, false, AppUsing.Bu)]
    public class LoginViewModel
        : Screen, IHandle<TokenCheckChanged>,
            IHandle<Data.Client.Messages.UserAuthenticationErrorMessage>
    {
        private readonly HeaderBarViewModel _headerBarViewModel;
        private readonly IMelranexLogger _logger;
        private readonly IAuthenticationTrayGrpcService _authenticationService;
        private readonly IAuthEventsService _authEventsService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IDataCleanupGrpcService _dataCleanupGrpcService;

        /// <summary>
        /// Milliseconds Authorize waits after a successful authentication before clearing the busy
        /// flags, so the buttons stay busy for 5 seconds.
        /// </summary>
        private const int DELAY_AFTER_SUCESS = 5000;

        public LoginViewModel(
            HeaderBarViewModel headerBarViewModel,
            IAuthenticationTrayGrpcService authenticationService,
            IAuthEventsService authEventsService,
            IEventAggregator eventAggregator,
            IDataCleanupGrpcService dataCleanupGrpcService,
            IMelranexLogger logger)
        {
            _headerBarViewModel = headerBarViewModel;
            _authenticationService = authenticationService;
            _authEventsService = authEventsService;
            _eventAggregator = eventAggregator;
            _dataCleanupGrpcService = dataCleanupGrpcService;
            _logger = logger;
        }

        private bool _isBusy;

        public bool IsBusy
        {
            get => _isBusy;
            set => Set(ref _isBusy, value);
        }

        private bool _loginBusy;

        /// <summary>
        /// Each button flag also writes IsBusy, so IsBusy follows whichever of the two flags was
        /// set last.
        /// </summary>
        public bool LoginBusy
        {
            get => _loginBusy;
            set
            {
                Set(ref _loginBusy, value);
                IsBusy = value;
            }
        }

        private bool _signupBusy;

        public bool SignUpBusy
        {
            get => _signupBusy;
            set
            {
                Set(ref _signupBusy, value);
                IsBusy = value;
            }
        }

        private string _error;

        public string Error
        {
            get => _error;
            set => Set(ref _error, value);
        }

        /// <summary>
        /// Leaving the screen drops any error text and busy state, so a later return starts clean.
        /// </summary>
        protected override Task OnDeactivateAsync(
            bool close,
            CancellationToken cancellationToken)
        {
            Error = string.Empty;
            SetBusy(false);

            return base.OnDeactivateAsync(close, cancellationToken);
        }

        /// <summary>
        /// Clearing busy here also undoes a busy flag left set by a TokenCheckChanged message while
        /// the screen was away.
        /// </summary>
        protected override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            Error = string.Empty;
            SetBusy(false);
            _dataCleanupGrpcService.Unauthenticate();
            _headerBarViewModel.ClearActions();

            return base.OnActivateAsync(cancellationToken);
        }

        public async Task Login()
        {
            await Authorize(LoginType.Login);
        }

        public async Task CreateAccount()
        {
            await Authorize(LoginType.SignUp);
        }

        /// <summary>
        /// Clears the previous error before the attempt, so only this attempt's outcome is shown.
        /// </summary>
        private async Task Authorize(LoginType type)
        {
            SetBusy(true, type);
            Error = string.Empty;
            
            try
            {
                SendAuthAttemptToAnalytics(type);                

                Result result = await _authenticationService.Authenticate(type);

                // Published once Authenticate returns, whether it succeeded or not; an exception
                // from Authenticate skips it.
                await _eventAggregator.PublishOnUIThreadAsync(new MinimizeApplicationBeforeAuthorizationMessage());

                if (!result.Success)
                {
                    // An empty or null error from the service falls back to the generic try-again
                    // text.
                    Error = string.IsNullOrEmpty(result.Error)
                        ? Strings.SomethingWentWrongPleaseTryAgainLaterOrContactSupport
                        : result.Error;
                }
                else
                {
                    await Task.Delay(DELAY_AFTER_SUCESS);
                }
            }
            catch (Exception e)
            {
                _logger.Error($"Failed to authenticate. LoginType: {type}", e);
                Error = Strings.SomethingWentWrongPleaseTryAgainLaterOrContactSupport;
            }
            finally
            {
                // Runs on success, failure and exception alike, so neither button is left busy.
                SetBusy(false);
            }
        }

        /// <summary>
        /// Example: (true, SignUp) sets only SignUpBusy; (true, Login) or (true, None) sets only
        /// LoginBusy; false clears both flags whatever the type. Clearing SignUpBusy before
        /// LoginBusy leaves IsBusy false at the end.
        /// </summary>
        private void SetBusy(bool isBusy, LoginType type = LoginType.None)
        {
            if (isBusy)
            {
                if (type == LoginType.SignUp)
                {
                    SignUpBusy = true;
                    return;
                }

                LoginBusy = true;
            }
            else
            {
                SignUpBusy = false;
                LoginBusy = false;
            }
        }

        public Task HandleAsync(TokenCheckChanged message, CancellationToken cancellationToken)
        {
            // When IsChecking is false, the login type is ignored and both flags are cleared.
            SetBusy(message.IsChecking, message.LoginType);
            return Task.CompletedTask;
        }

        public Task HandleAsync(
            Data.Client.Messages.UserAuthenticationErrorMessage message,
            CancellationToken cancellationToken)
        {
            // An empty message keeps the current error instead of wiping it.
            if (!string.IsNullOrEmpty(message.ErrorMessage))
            {
                Error = message.ErrorMessage;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Activates this screen first, then asks for the enter-master-password screen to close.
        /// </summary>
        public async Task Show()
        {
            await _eventAggregator.PublishOnUIThreadAsync(new ActivateScreenMessage(this));
            await _eventAggregator.PublishOnUIThreadAsync(new CloseEnterMpViewModelMessage());
        }

        /// <summary>
        /// Only Login and SignUp send an event; None sends nothing.
        /// </summary>
        private void SendAuthAttemptToAnalytics(LoginType loginType)
        {
            switch (loginType)
            {
                case LoginType.Login:
                    _authEventsService.LoginAttemptUser();
                    break;

                case LoginType.SignUp:
                    _authEventsService.RegisterAttempt();
                    break;
            }
        }
    }
}
