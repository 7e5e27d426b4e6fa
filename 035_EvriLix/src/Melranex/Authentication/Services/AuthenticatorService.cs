/*
 * Drives sign-in on the tray side, either automatically from stored tokens or after a deep link
 * delivers an exchange token. Both paths pass tokens to the token handler, fetch the user from the
 * API, set it as the local current user, push it to the client over gRPC when the app mutex is
 * locked, and publish UserAuthenticatedMessage through MediatR. If the app mutex is not locked,
 * auto login is skipped and the login screen is shown instead. Errors are logged and turned into
 * false or a failed Result.
 */
using Melranex.Authentication.Exceptions;
using MediatR;
using Melranex.Authentication.Interfaces;
using Melranex.Authentication.Interfaces.Api;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Analytics.Interfaces.MooseContext.Application.CurrentState;
using EvriLix.Analytics.Interfaces.MooseContext.User;
using EvriLix.Api;
using EvriLix.Api.Contracts;
using EvriLix.Api.Contracts.OAuth;
using EvriLix.Api.HttpHandlers;
using EvriLix.Core.Exception;
using EvriLix.Core.Functional;
using EvriLix.Core.Login;
using EvriLix.Core.Topics.Auth;
using EvriLix.Core.Topics.Subscription;
using EvriLix.Core.UserSession;
using EvriLix.Core.UserSession.Interface;
using EvriLix.Data.Contracts.Auth;
using EvriLix.Data.Defaults;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Data.Tray.Contracts.Communication;
using EvriLix.Data.Tray.Contracts.Grpc;
using EvriLix.Data.Tray.MediatorMessages;
using EvriLix.Infrastructure;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using System;
using System.Threading;
using System.Threading.Tasks;
using IAuthenticationTokenStorage = Melranex.Authentication.Interfaces.IAuthenticationTokenStorage;

namespace Melranex.Authentication.Services
{
    public class AuthenticatorService : IAuthenticatorService
    {
        private readonly SemaphoreSlim _authenticationSemaphore;
        private readonly IAuthenticationTokenStorage _tokenStorage;
        private readonly IMelranexLogger _logger;
        private readonly ITokenHandler _tokenHandler;
        private readonly IMediator _mediator;
        private readonly IAuthScreenActivatorGrpcService _loginScreenActivatorGrpcService;
        private readonly ISubscriptionEventsService _subscriptionEventsService;
        private readonly IMooseUserContextSetter _mooseUserContextSetter;
        private readonly IMooseAppCurrentStateContextSetter _appCurrentStateContextSetter;
        private readonly IAuthEventsService _authEventsService;
        private readonly ICurrentUser _currentUser;
        private readonly IApiUserAuthenticator _userAuthenticator;
        private readonly ITokenCheckHandler _tokenCheckHandler;
        private readonly ICurrentUserGrpcService _currentUserGrpcService;
        private readonly IMainAppInfoService _mainAppInfoService;
        private readonly IGrpcRequestTrayWrapper _grpcRequestTrayWrapper;
        private readonly IApiUserClient _apiUserClient;

        public AuthenticatorService(
            IAuthenticationTokenStorage tokenStorage,
            IMelranexLogger logger,
            ITokenHandler tokenHandler,
            IMediator mediator,
            IAuthScreenActivatorGrpcService loginScreenActivatorGrpcService,
            ISubscriptionEventsService subscriptionEventsService,
            IMooseUserContextSetter mooseUserContextSetter,
            IMooseAppCurrentStateContextSetter appCurrentStateContextSetter,
            IAuthEventsService authEventsService,
            IApiUserClient apiUserClient,
            ICurrentUser currentUser,
            IApiUserAuthenticator userAuthenticator,
            ITokenCheckHandler tokenCheckHandler,
            ICurrentUserGrpcService currentUserGrpcService,
            IMainAppInfoService mainAppInfoService,
            IGrpcRequestTrayWrapper grpcRequestTrayWrapper)
        {
            _tokenStorage = tokenStorage;
            _logger = logger;
            _tokenHandler = tokenHandler;
            _mediator = mediator;
            _loginScreenActivatorGrpcService = loginScreenActivatorGrpcService;
            _subscriptionEventsService = subscriptionEventsService;
            _mooseUserContextSetter = mooseUserContextSetter;
            _appCurrentStateContextSetter = appCurrentStateContextSetter;
            _authEventsService = authEventsService;
            _apiUserClient = apiUserClient;
            _currentUser = currentUser;
            _userAuthenticator = userAuthenticator;
            _tokenCheckHandler = tokenCheckHandler;
            _currentUserGrpcService = currentUserGrpcService;
            _mainAppInfoService = mainAppInfoService;
            _grpcRequestTrayWrapper = grpcRequestTrayWrapper;
            _authenticationSemaphore = new SemaphoreSlim(1, 1);
        }
    
        public async Task AttemptAutoLoginWithFallbackToLoginScreen()
        {
            // The token attempt is skipped entirely here, so the login screen opens even when
            // tokens are stored.
            if (!_mainAppInfoService.IsAppMutexLocked())
            {
                await _loginScreenActivatorGrpcService.ActivateLoginScreen();
                return;
            }

            // Any failure inside AttemptAutoLogin, exceptions included, arrives here as false and
            // leads to the login screen.
            var autoLoginSuccessful = await AttemptAutoLogin();
            if (!autoLoginSuccessful)
            {
                await _loginScreenActivatorGrpcService.ActivateLoginScreen();
            }
            else
            {
                // Only a successful auto-login is reported, as a login the app started; a failure
                // just opens the login screen.
                _authEventsService.LoginSuccessApp();
            }
        }

        /// <summary>
        /// Registration and login by deep link take the same path; only the entry name differs.
        /// </summary>
        public Task<Result> RegisterPostDeepLink(string exchangeToken) =>
            AuthenticationPostDeepLink(exchangeToken);

        public Task<Result> LoginPostDeepLink(string exchangeToken) =>
            AuthenticationPostDeepLink(exchangeToken);

        private async Task<Result> AuthenticationPostDeepLink(string exchangeToken)
        {
            try
            {
                // One timeout covers the whole sequence: the token exchange, the user fetch and
                // the publish share this token, so a slow exchange leaves less time for the rest.
                using var cts = new CancellationTokenSource(Constants.TimeoutTime);

                var tokenResponse = await _userAuthenticator.RetrieveToken(exchangeToken, cts.Token);
                // The new pair reaches the token handler before the user is requested.
                _tokenHandler.UpdateTokens(tokenResponse.Token, tokenResponse.RenewToken);
                _logger.Info("Authentication tokens are set.");

                var user = await _apiUserClient.GetUser(cts.Token);
                await _currentUser.SetUser(user);
                _logger.Info("Current user is set on sys-tray side.");
                // The user is set locally before it is pushed to the client. A client gRPC failure
                // there is only logged, so it does not fail the login.
                await SetCurrentUserOnClient(user!);

                // Published only after both the tray and the client have been given the user.
                await _mediator.Publish(new UserAuthenticatedMessage(), cts.Token);
                return Result.Ok();
            }
            catch (Exception e) when (e is ApiException or AuthenticationException)
            {
                _logger.Error("Auth post DeepLink failed", e);
                return Result.Fail(e.Message);
            }
            catch (Exception e)
            {
                _logger.Error("Auth post DeepLink failed", e);
                return Result.Fail(Strings.FailedToAuthUser);
            }
        }

        private async Task<bool> AttemptAutoLogin()
        {
            try
            {
                // LoadTokens fills the storage cache, so once it returns true,
                // GetAuthenticationTokens below returns the pair just read and not null.
                var tokenExists = _tokenStorage.LoadTokens();
                if (!tokenExists)
                {
                    _logger.Info($"Auto login failed: no tokens in Windows Credentials");
                    return false;
                }

                var token = _tokenStorage.GetAuthenticationTokens();
                _tokenHandler.UpdateTokens(token.AuthenticationToken, token.RenewalToken);
                _logger.Info("Authentication tokens are set.");

                // Unlike the deep-link path, the timeout starts here, after the tokens are loaded,
                // and covers only fetching the user and publishing.
                using var cts = new CancellationTokenSource(Constants.TimeoutTime);
                var user = await _apiUserClient.GetUser(cts.Token);
                
                await _currentUser.SetUser(user);
                _logger.Info("Current user is set on sys-tray side.");
                await SetCurrentUserOnClient(user!);

                await _mediator.Publish(new UserAuthenticatedMessage(), cts.Token);

                return true;
            }
            catch (Exception e)
            {
                // Every exception, a timeout included, is logged and ends as false, which makes
                // the caller show the login screen.
                _logger.Error("Auto-Login failed, it threw an exception", e);
            }

            return false;
        }

        private void SendAnalyticsPostSuccessfulAuthentication()
        {
            // Requires the current user to be set. The B2B flag is true only for the Business
            // plan, and the plan is also saved as the subscription status.
            var userPlan = _currentUser.User!.UserPlan;
            _mooseUserContextSetter.SetUserFingerprint();
            _appCurrentStateContextSetter.SetIsB2BAccountValue(userPlan == UserPlan.Business);
            
            _subscriptionEventsService.SaveUserSubscriptionStatus(userPlan);
        }

        private async Task SetCurrentUserOnClient(User user)
        {
            // The client is told about the user only while the app mutex is locked.
            if (_mainAppInfoService.IsAppMutexLocked())
            {
                try
                {
                    await _currentUserGrpcService.SetUser(user);
                }
                catch (MelranexClientGrpcException e)
                {
                    // Only client gRPC exceptions are caught here. Any other exception reaches the
                    // caller's catch and fails the login.
                    _logger.Warning("Grpc failed when setting user on client.", e);
                }
            }
        }
    }
}
