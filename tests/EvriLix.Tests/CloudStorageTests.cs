using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.CloudStorage.Services;
using EvriLix.Shared;
using Xunit;

namespace EvriLix.Tests;

/// <summary>
/// 040: the storage service and quota provider, over the real API service with a recording HTTP handler.
/// </summary>
public class CloudStorageTests
{
    private sealed class Handler(HttpStatusCode status, string body) : HttpMessageHandler
    {
        public readonly List<HttpRequestMessage> Requests = new();

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Requests.Add(request);
            return Task.FromResult(new HttpResponseMessage(status) { Content = new StringContent(body, Encoding.UTF8, "application/json") });
        }
    }

    private static (CloudStorageApiService, CloudStorageHttpClient) Api(Handler handler)
    {
        var storage = new CloudStorageHttpClient(handler) { BaseAddress = new Uri("http://localhost/") };
        return (new CloudStorageApiService(storage, new DefaultHttpClient(handler)), storage);
    }

    [Fact]
    public async Task Quota_IsReadFromTheStorageServiceWithItsUsedFraction()
    {
        var handler = new Handler(HttpStatusCode.OK, "{\"available\":75,\"used\":25,\"limit\":100}");
        var (api, _) = Api(handler);

        var quota = await new CloudStorageQuotaProvider(api).GetQuota();

        Assert.Equal(75, quota.Available);
        Assert.Equal(100, quota.Limit);
        Assert.Equal(0.25, quota.UsedFraction);
    }

    [Fact]
    public async Task DeleteFiles_SendsTheIdsAndSkipsForbiddenButNotOtherFailures()
    {
        var id1 = Guid.NewGuid();
        var id2 = Guid.NewGuid();
        var forbidden = new Handler(HttpStatusCode.Forbidden, "{}");
        var (api, storage) = Api(forbidden);

        await new CloudStorageService(api, storage).DeleteFiles(new[] { id1, id2 });

        Assert.Equal(HttpMethod.Delete, forbidden.Requests[0].Method);
        Assert.Contains($"object_ids={id1},{id2}", Uri.UnescapeDataString(forbidden.Requests[0].RequestUri!.Query));

        var (failingApi, failingStorage) = Api(new Handler(HttpStatusCode.InternalServerError, "{}"));
        await Assert.ThrowsAnyAsync<HttpRequestException>(() => new CloudStorageService(failingApi, failingStorage).DeleteFiles(new[] { id1 }));
    }
}
