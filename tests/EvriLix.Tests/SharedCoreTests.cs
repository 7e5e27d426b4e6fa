using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Shared.Core;
using EvriLix.Shared.Core.Extensions.Exceptions;
using EvriLix.Shared.Core.Extensions.Http;
using EvriLix.Shared.Data;
using Xunit;
using AsyncTaskEx = EvriLix.Shared.Core.Extensions.Async.TaskEx;
using ExceptionHelper = EvriLix.Shared.Core.Extensions.Exceptions.ExceptionHelper;

namespace EvriLix.Tests;

public class SharedCoreTests
{
    private sealed class Recorder(List<string> calls, string name) : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            calls.Add(name);
            return base.SendAsync(request, cancellationToken);
        }
    }

    private sealed class Answer(HttpResponseMessage response) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) => Task.FromResult(response);
    }

    [Fact]
    public async Task PipelineRunsHandlersInOrderThenTheInnerHandler()
    {
        var calls = new List<string>();
        var pipeline = new Answer(new HttpResponseMessage(HttpStatusCode.OK)).CreatePipeline(new Recorder(calls, "A"), new Recorder(calls, "B"));
        using var client = new HttpClient(pipeline);

        await client.GetAsync("http://localhost/");

        Assert.Equal(["A", "B"], calls);
        var inner = new Answer(new HttpResponseMessage());
        Assert.Same(inner, inner.CreatePipeline());
        Assert.Throws<ArgumentNullException>(() => ((HttpMessageHandler)null!).CreatePipeline());
    }

    [Fact]
    public async Task AFailedResponseThrowsWithItsErrorBody()
    {
        var failed = new HttpResponseMessage(HttpStatusCode.Conflict) { Content = new StringContent("name taken") };

        var ex = await Assert.ThrowsAsync<HttpRequestException>(() => failed.EnsureSuccessStatusCodeWithErrorBody());

        Assert.Equal("name taken", ex.Data["RequestErrorBody"]);
        Assert.Equal(nameof(SharedCoreTests), ex.Data["CallerFileName"]);
        await new HttpResponseMessage(HttpStatusCode.OK).EnsureSuccessStatusCodeWithErrorBody();
    }

    [Fact]
    public async Task WhenAllGivesBothResultsAndEveryFailure()
    {
        Assert.Equal((1, "a"), await AsyncTaskEx.WhenAll(Task.FromResult(1), Task.FromResult("a")));

        var both = AsyncTaskEx.WhenAll(Task.FromException<int>(new IOException()), Task.FromException<int>(new TimeoutException()));
        var ex = await Assert.ThrowsAsync<AggregateException>(() => both);
        Assert.Equal(2, ex.InnerExceptions.Count);
        await Assert.ThrowsAsync<IOException>(() => TaskEx.WhenAll(Task.FromException<int>(new IOException()), Task.FromResult(2)));
    }

    [Fact]
    public void CollectionHelpersKeepOrderAndBounds()
    {
        int[] items = [1, 2, 3, 4, 5, 6];
        Assert.Equal([2, 3, 5, 6], items.GetSurroundingItems(4, 2));
        Assert.Equal([2], items.GetSurroundingItems(1, 1));
        Assert.Empty(items.GetSurroundingItems(9));

        var (even, odd) = items.Split(i => i % 2 == 0);
        Assert.Equal([2, 4, 6], even);
        Assert.Equal([1, 3, 5], odd);

        var removed = new List<int>();
        var list = new List<int>(items);
        Assert.Equal(3, list.RemoveAll(i => i > 3, removed.Add));
        Assert.Equal([4, 5, 6], removed);
    }

    [Fact]
    public void ExceptionRulesUnwrapOneInnerAndTellCancellations()
    {
        var inner = new IOException();
        Assert.Same(inner, ExceptionHelper.UnwrapAggregateException(new AggregateException(inner)));
        var two = new AggregateException(inner, new TimeoutException());
        Assert.Same(two, ExceptionHelper.UnwrapAggregateException(two));

        using var source = new CancellationTokenSource();
        Assert.True(ExceptionHelper.IsCancellationException(new OperationCanceledException(source.Token), source.Token));
        Assert.False(ExceptionHelper.IsCancellationException(new OperationCanceledException(CancellationToken.None), source.Token));
        Assert.True(ExceptionHelper.IsCancellationException(new PlatformException("[CANCELLED] upload")));
        Assert.False(ExceptionHelper.IsCancellationException(new PlatformException("disk full")));
        Assert.True(ExceptionHelper.IsSharingViolation(new Win32Exception(32)));
        Assert.Equal([two, inner], ExceptionHelper.GetInnerExceptions(new InvalidOperationException("x", two)).Skip(1));
    }
}
