using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using EvriLix.Shared;
using EvriLix.Shared.Contracts.Sharing;
using EvriLix.Sharing;
using Xunit;

namespace EvriLix.Tests;

/// <summary>
/// 039: the identities mapping that SharingModule registers, asking the backend through its HTTP client.
/// </summary>
public class SharingTests
{
    private sealed class Backend(HttpStatusCode status, string json) : HttpMessageHandler
    {
        public readonly List<Uri> Requests = new();

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Requests.Add(request.RequestUri);
            return Task.FromResult(new HttpResponseMessage(status) { Content = new StringContent(json, Encoding.UTF8, "application/json") });
        }
    }

    private static IIdentitiesMappingService Mapping(Backend backend)
    {
        var builder = new ContainerBuilder();
        builder.RegisterModule<SharingModule.V4>();
        builder.RegisterInstance(new BackendHttpClient(backend) { BaseAddress = new Uri("http://localhost/") });
        return builder.Build().Resolve<IIdentitiesMappingService>();
    }

    [Fact]
    public async Task Identities_are_mapped_to_emails_through_one_query()
    {
        var first = Guid.NewGuid();
        var second = Guid.NewGuid();
        var backend = new Backend(HttpStatusCode.OK,
            $"{{\"0\":{{\"identity_id\":\"{first}\",\"email\":\"a@example.com\"}},\"1\":{{\"identity_id\":\"{second}\",\"email\":\"b@example.com\"}}}}");

        var emails = await Mapping(backend).MapUserIdentitiesToEmails([first, second]);

        Assert.Equal("a@example.com", emails[first]);
        Assert.Equal("b@example.com", emails[second]);
        var request = Assert.Single(backend.Requests);
        Assert.Equal("/v1/users/identities/map", request.AbsolutePath);
        Assert.Equal($"?identityIds%5b%5d={first}&identityIds%5b%5d={second}", request.Query);
    }

    [Fact]
    public async Task No_identities_ask_nothing_and_a_refusal_throws()
    {
        var idle = new Backend(HttpStatusCode.OK, "{}");
        Assert.Empty(await Mapping(idle).MapUserIdentitiesToEmails([]));
        Assert.Empty(idle.Requests);

        var refusing = new Backend(HttpStatusCode.Forbidden, "{\"error\":\"no\"}");
        await Assert.ThrowsAnyAsync<HttpRequestException>(() => Mapping(refusing).MapUserIdentitiesToEmails([Guid.NewGuid()]));
    }
}
