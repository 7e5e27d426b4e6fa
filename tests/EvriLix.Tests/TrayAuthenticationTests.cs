using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Authentication.Services;
using EvriLix.Api;
using EvriLix.Api.Contracts;
using EvriLix.Api.HttpHandlers;
using EvriLix.Analytics.Interfaces.MooseContext.Application.CurrentState;
using EvriLix.Analytics.Interfaces.MooseContext.User;
using EvriLix.Core.Helpers.ProcessStartService;
using EvriLix.Core.Login;
using EvriLix.Core.Topics.Auth;
using EvriLix.Core.Topics.Subscription;
using EvriLix.Core.UserSession;
using EvriLix.Core.UserSession.Interface;
using EvriLix.Data.Contracts.Auth;
using EvriLix.Data.Tray.Contracts.Communication;
using EvriLix.Data.Tray.Contracts.Grpc;
using EvriLix.Infrastructure;
using EvriLix.Logging.Interfaces;
using Melranex.Authentication.Exceptions;
using Melranex.Authentication.Interfaces;
using Melranex.Authentication.Interfaces.Api;
using Melranex.Authentication.Services;
using MediatR;
using Xunit;
using Recorder = EvriLix.Tests.SyncEngineDecisionTests.Recorder;

namespace EvriLix.Tests;

/// <summary>
/// 035's tray sign-in: the token pair the API client renews is kept in the credential store and
/// signs the user in again, until sign-out clears it.
/// </summary>
public class TrayAuthenticationTests
{
    private sealed class CredentialStore : IWindowsCredentialService
    {
        public readonly Dictionary<string, string> Saved = new();
        public bool CredentialExists(string identifier) => Saved.ContainsKey(identifier);
        public bool TryGetCredential(string identifier, out string result) => Saved.TryGetValue(identifier, out result);
        public bool SaveCredential(string identifier, string value) { Saved[identifier] = value; return true; }
        public bool DeleteCredential(string identifier) => Saved.Remove(identifier);
        public Task<bool> DeleteCredentialWithRetry(string identifier) => Task.FromResult(Saved.Remove(identifier));
    }

    private sealed class Tokens : ITokenHandler
    {
        public event EventHandler TokenRenewFailed;
        public event EventHandler<AuthenticationTokenRenewedEventArgs> AuthenticationTokenRenewed;
        public Task<bool> VerifyUserAuthenticated() => Task.FromResult(true);
        public void UpdateTokens(string authToken, string renewalToken) { }
        public HttpClient GetClient() => null;
        public void Renew(string token, string renewal) => AuthenticationTokenRenewed?.Invoke(this, new(new AuthenticationTokenPair(token, renewal)));
    }

    private static ApiUserAuthenticator Api(List<(string, object[])> calls, ITokenHandler tokens) =>
        new(Recorder.For<IApiClient>(calls), Recorder.For<IApiUserClient>(calls), tokens,
            Recorder.For<IMelranexLogger>(calls), Recorder.For<IProcessStartService>(calls));

    [Fact]
    public async Task ARenewedTokenPairIsStoredAndSignsTheUserInAgainUntilSignOut()
    {
        var calls = new List<(string, object[])>();
        var tokens = new Tokens();
        var store = new CredentialStore();
        var authenticator = new PersistedAuthenticator(Api(calls, tokens), null, new AuthenticationTokenStorage(store), Recorder.For<IMelranexLogger>(calls));
        var events = new List<string>();
        authenticator.TokensUpdated += (_, _) => events.Add("updated");
        authenticator.Authenticated += (_, _) => events.Add("in");
        authenticator.Unauthenticated += (_, e) => events.Add(e.User.IsAuthenticated ? "in?" : "out");

        Assert.False((await authenticator.Authenticate(CancellationToken.None)).Success);

        tokens.Renew("token", "renewal");
        Assert.Equal("token", store.Saved["EvriLix/Token"]);
        Assert.True((await authenticator.Authenticate(CancellationToken.None)).Success);
        Assert.Contains(calls, c => c.Item1 == "Authenticate" && c.Item2.Length == 2 && (string)c.Item2[0] == "token" && (string)c.Item2[1] == "renewal");

        await authenticator.Unauthenticate();
        Assert.Empty(store.Saved);
        Assert.Equal(new[] { "updated", "in", "out" }, events);
    }

    [Fact]
    public async Task AnExchangeTokenBeforeAnySignInAttemptIsRefused()
    {
        var api = Api(new List<(string, object[])>(), new Tokens());

        await Assert.ThrowsAsync<AuthenticationException>(() => api.RetrieveToken("exchange", CancellationToken.None));
    }

    [Fact]
    public void AHalfTokenPairIsNeverStored()
    {
        var store = new CredentialStore();
        var storage = new AuthenticationTokenStorage(store);

        Assert.False(storage.SaveTokens("token", ""));
        Assert.False(storage.LoadTokens());
        Assert.Empty(store.Saved);
    }

    [Fact]
    public async Task AutoLogin_WithoutStoredTokensOpensTheLoginScreen_AndReportsNoLogin()
    {
        var calls = new List<object>();
        var answers = new Dictionary<string, object> { ["IsAppMutexLocked"] = true, ["LoadTokens"] = false };
        T Fake<T>() where T : class => SysTrayTests.Recorder.For<T>(calls, answers);
        var service = new AuthenticatorService(Fake<Melranex.Authentication.Interfaces.IAuthenticationTokenStorage>(), Fake<IMelranexLogger>(), Fake<ITokenHandler>(), Fake<IMediator>(),
            Fake<IAuthScreenActivatorGrpcService>(), Fake<ISubscriptionEventsService>(), Fake<IMooseUserContextSetter>(),
            Fake<IMooseAppCurrentStateContextSetter>(), Fake<IAuthEventsService>(), Fake<IApiUserClient>(), Fake<ICurrentUser>(),
            Fake<IApiUserAuthenticator>(), Fake<ITokenCheckHandler>(), Fake<ICurrentUserGrpcService>(), Fake<IMainAppInfoService>(),
            Fake<IGrpcRequestTrayWrapper>());

        await service.AttemptAutoLoginWithFallbackToLoginScreen();
        Assert.Contains("ActivateLoginScreen", calls);
        Assert.DoesNotContain("LoginSuccessApp", calls);
    }
}
