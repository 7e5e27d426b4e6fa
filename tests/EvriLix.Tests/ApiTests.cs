using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Api;
using EvriLix.Api.HttpHandlers;
using EvriLix.Data.Exceptions;
using EvriLix.Data.Models;
using EvriLix.Infrastructure.Settings;
using EvriLix.Logging.Interfaces;
using Xunit;
using static EvriLix.Tests.SyncEngineDecisionTests;

namespace EvriLix.Tests;

public class ApiTests
{
    /// <summary>The server's side: answers each request with the next reply, and keeps what it was sent.</summary>
    private sealed class Server(params Func<HttpRequestMessage, HttpResponseMessage>[] replies) : HttpMessageHandler
    {
        public readonly List<(string Request, string Authorization)> Seen = new();
        private int _next;

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Seen.Add(($"{request.Method} {request.RequestUri.PathAndQuery}", request.Headers.Authorization?.ToString()));
            return Task.FromResult(replies[_next++](request));
        }
    }

    private static HttpResponseMessage Json(HttpStatusCode status, string json) =>
        new(status) { Content = new StringContent(json) };

    private static ApiClient Client(TokenHandler tokens) =>
        new(tokens, Recorder.For<IMelranexLogger>(new List<(string, object[])>()));

    [Fact]
    public async Task AStoredValueIsReadWithTheUsersTokenAndThenServedFromTheCache()
    {
        var server = new Server(_ => Json(HttpStatusCode.OK, "{\"key\":\"cloud_keys\",\"value\":\"abc\"}"),
            _ => Json(HttpStatusCode.NotFound, "{\"errors\":{\"code\":404,\"message\":\"No such key\"}}"));
        var tokens = new TokenHandler(server, new Uri("https://api.test/"));
        var client = Client(tokens);
        client.Authenticate("auth-1", "renew-1");

        var first = await client.GetStorageValue("cloud_keys");
        var again = await client.GetStorageValue("cloud_keys");
        var missing = await client.GetStorageValue("index_keys");

        Assert.Equal("abc", first.Value.Value);
        Assert.Equal("abc", again.Value.Value);
        Assert.Equal(new[] { ("GET /v1/storage/kv/cloud_keys", "Bearer token:auth-1"), ("GET /v1/storage/kv/index_keys", "Bearer token:auth-1") }, server.Seen);
        Assert.False(missing.Success);
        Assert.Equal(404, missing.ErrorCode);
        Assert.Equal("No such key", missing.Error);
    }

    [Fact]
    public async Task AnExpiredTokenIsRenewedOnceAndTheRequestSentAgain_ARefusedRenewalSignsTheUserOut()
    {
        var server = new Server(_ => Json(HttpStatusCode.Unauthorized, ""),
            _ => Json(HttpStatusCode.OK, "{\"token\":\"auth-2\",\"renew_token\":\"renew-2\"}"),
            _ => Json(HttpStatusCode.OK, "{\"key\":\"k\",\"value\":\"v\"}"),
            _ => Json(HttpStatusCode.Unauthorized, ""),
            _ => Json(HttpStatusCode.NotFound, ""));
        var tokens = new TokenHandler(server, new Uri("https://api.test/"));
        AuthenticationTokenPair renewed = null;
        var failures = 0;
        tokens.AuthenticationTokenRenewed += (_, e) => renewed = e.TokenPair;
        tokens.TokenRenewFailed += (_, _) => failures++;
        var client = Client(tokens);
        client.Authenticate("auth-1", "renew-1");

        var value = await client.GetStorageValue("k");
        var refused = await client.AddStorageValue("k2", "v2");

        Assert.Equal("v", value.Value.Value);
        Assert.Equal(("auth-2", "renew-2"), (renewed.Token, renewed.RenewalToken));
        Assert.Equal(new[] { "GET /v1/storage/kv/k", "POST /v1/users/tokens/renew", "GET /v1/storage/kv/k", "POST /v1/storage/kv", "POST /v1/users/tokens/renew" },
            server.Seen.ConvertAll(s => s.Request));
        Assert.Equal("Bearer token:auth-2", server.Seen[2].Authorization);
        Assert.False(refused.Success);
        Assert.Equal(401, refused.ErrorCode);
        Assert.Equal(1, failures);
    }

    [Fact]
    public void AProtectedStoredValueCannotBeChangedOnceLoaded()
    {
        var values = new StorageValueManager(Recorder.For<IMelranexLogger>(new List<(string, object[])>()));
        values.Load(new[] { new StorageValue { Key = "cloud_keys", Value = "k1" }, new StorageValue { Key = "theme", Value = "dark" } });

        values.AddOrUpdateValue("theme", "light");
        values.AddOrUpdateValue("cloud_keys", "k1");

        Assert.Throws<StorageValueException>(() => values.AddOrUpdateValue("cloud_keys", "k2"));
        Assert.True(values.TryGetValue("theme", out var theme));
        Assert.Equal("light", theme.Value);
        values.TryGetValue("cloud_keys", out var keys);
        keys.Value = "changed behind its back";
        Assert.Throws<StorageValueException>(() => values.GetAllValues());
    }

    [Fact]
    public async Task AUserActionIsPostedUnderData_ARefusalThrows()
    {
        string body = null;
        var server = new Server(r => { body = r.Content.ReadAsStringAsync().Result; return Json(HttpStatusCode.OK, "{}"); }, _ => Json(HttpStatusCode.BadRequest, "{}"));
        var client = new UserActionsApiClient(new TokenHandler(server, new Uri("https://api.test/")));
        var actions = new[] { new EvriLix.Api.Contracts.User.UserAction { Action = EvriLix.Api.Contracts.User.UserActionType.LogInUser, Date = "2020-01-02 03:04:05.678" } };

        await client.SendUserAction(actions, CancellationToken.None);
        await Assert.ThrowsAsync<HttpRequestException>(() => client.SendUserAction(actions, CancellationToken.None));

        Assert.Equal("POST /v1/users/actions", server.Seen[0].Request);
        Assert.Equal("{\"data\":[{\"action\":\"log_in_user\",\"date\":\"2020-01-02 03:04:05.678\",\"platform\":\"win\"}]}", body);
    }
}
