using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Security;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Shared.Core;
using EvriLix.Shared.Core.Extensions.Exceptions;
using EvriLix.Shared.Core.Extensions.Http;
using EvriLix.Shared.Core.Extensions.Synchronization;
using EvriLix.Shared.Core.Helpers;
using EvriLix.Shared.Core.JsonConverters;
using EvriLix.Shared.Core.Services;
using EvriLix.Shared.Core.Utility;
using EvriLix.Shared.Data;
using R3;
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
    public void FilePathsAreHiddenInMessages()
    {
        const string message = @"Could not find file 'C:\Users\ann\tax 2024.pdf' or \\nas\share\x.txt";

        Assert.True(FilePathsObfuscator.ContainsFilePath(message));
        Assert.Equal("Could not find file '<OBFUSCATED_PATH>' or <OBFUSCATED_PATH>", FilePathsObfuscator.ObfuscateFilePaths(message));
        Assert.False(FilePathsObfuscator.ContainsFilePath("Sync finished: 3 files"));
    }

    [Fact]
    public void SetPrivateFieldValueReachesTheBaseExceptionsMessage()
    {
        var ex = new IOException(@"C:\secret\a.txt is locked");

        ReflectionHelper.SetPrivateFieldValue(ex, "_message", FilePathsObfuscator.ObfuscateFilePaths(ex.Message));

        Assert.Equal("<OBFUSCATED_PATH>", ex.Message);
        Assert.Throws<MissingFieldException>(() => ReflectionHelper.SetPrivateFieldValue(ex, "_nothing", 1));
    }

    [Fact]
    public void ReverseTextReaderReadsLinesFromTheLastAcrossBlocks()
    {
        var path = Path.GetTempFileName();
        var longLine = new string('x', 5000);
        File.WriteAllText(path, $"first\r\n{longLine}\nlast\n", new UTF8Encoding(true));
        try
        {
            using var reader = new ReverseTextReader(path, Encoding.UTF8);
            Assert.Equal("last", reader.ReadLine());
            Assert.Equal(longLine, reader.ReadLine());
            Assert.Equal("first", reader.ReadLine());
            Assert.Null(reader.ReadLine());
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void PathSanitizerMakesNamesWindowsAccepts()
    {
        Assert.True(PathSanitizer.TrySanitizeFullPath(@"docs\a:b\CON.txt", isFile: true, out var sanitized));
        Assert.Equal(@"docs\a_b\CON_.txt", sanitized);
        Assert.False(PathSanitizer.TrySanitizeFullPath(@"docs\report.txt", isFile: true, out sanitized));
        Assert.Equal(@"docs\report.txt", sanitized);

        var longName = new string('n', 300) + ".txt";
        Assert.EndsWith(".txt", PathSanitizer.SanitizeFile(longName));
        Assert.Equal(255, PathSanitizer.SanitizeFile(longName).Length);
        Assert.Equal("my draft__", PathSanitizer.NeutralizeTrailingDotOrSpace("my draft ."));
        const string godMode = "GodMode.{ED7BA470-8E54-465E-825C-99712043E01C}";
        Assert.True(PathSanitizer.IsGodModeDir(@"C:\x\" + godMode));
        Assert.Equal("GodMode_{ED7BA470-8E54-465E-825C-99712043E01C}", PathSanitizer.NeutralizeShellActingName(godMode));
    }

    [Fact]
    public void PathRelationsIgnoreCaseAndNeedASeparator()
    {
        Assert.Equal(@"a\b", @"a\b\c.txt".GetParentPath());
        Assert.Equal(string.Empty, "c.txt".GetParentPath());
        Assert.True(PathHelper.IsChildOrDescendant(@"A\B", @"a\b\c\d"));
        Assert.False(PathHelper.IsChildOrDescendant(@"a\b", @"a\bc"));
        Assert.False(PathHelper.IsChildOrDescendant(@"a\b", @"a\b"));
        Assert.True(@"a\b\c".IsDirectChild(@"a\b"));
        Assert.False(@"a\b\c\d".IsDirectChild(@"a\b"));
        Assert.True(@"a\b".IsSubdirectoryOf(@"a\b\"));
    }

    private enum Kind
    {
        [EnumMember(Value = "shared_folder")] SharedFolder,
        File
    }

    private sealed record Item([property: JsonConverter(typeof(JsonStringEnumMemberConverter<Kind>))] Kind Kind,
        [property: JsonConverter(typeof(JsonBase64Converter))] byte[] Salt);

    [Fact]
    public async Task JsonRoundTripsThroughEnumMemberNamesAndBase64()
    {
        var json = await new Item(Kind.SharedFolder, [1, 2, 3]).FromObjectToJson();

        Assert.Equal("""{"Kind":"shared_folder","Salt":"AQID"}""", json);
        var back = await Encoding.UTF8.GetBytes("""{"Kind":"FILE","Salt":"AQID"}""").FromJsonToObject<Item>();
        Assert.Equal(Kind.File, back!.Kind);
        Assert.Equal([1, 2, 3], back.Salt);
        using var content = new StringContent("""{"Kind":"folder","Salt":null}""");
        await Assert.ThrowsAsync<JsonException>(() => content.FromJsonToObject<Item>());
    }

    [Fact]
    public async Task LockAsyncHoldsTheSemaphoreUntilDisposed()
    {
        var semaphore = new SemaphoreSlim(1, 1);
        var held = await semaphore.LockAsync();
        var second = semaphore.LockAsync();

        Assert.False(second.IsCompleted);
        held.Dispose();
        held.Dispose();
        (await second).Dispose();
        Assert.Equal(1, semaphore.CurrentCount);
        await Assert.ThrowsAnyAsync<OperationCanceledException>(async () =>
        {
            using var _ = await semaphore.LockAsync();
            await semaphore.LockAsync(new CancellationToken(true));
        });
    }

    [Fact]
    public void UnmanagedSecureStringReadsTheSecretUntilDisposed()
    {
        using var secret = new SecureString();
        foreach (var c in "hunter2") secret.AppendChar(c);

        var unmanaged = new UnmanagedSecureString(secret);
        Assert.True(unmanaged.Value.SequenceEqual("hunter2".AsSpan()));
        unmanaged.Dispose();
        Assert.Throws<ObjectDisposedException>(() => unmanaged.Value.Length);
    }

    [Fact]
    public void TextHelpers()
    {
        Assert.Equal(@"\c\b\a\b", @"\a\b\a\b".ReplaceFirst(@"\a\b", @"\c\b"));
        Assert.Equal("1.5 KB", 1536L.FormatAsBytesSizeFullRange().Replace(',', '.'));
        Assert.Equal("0 B", (-5L).FormatAsBytesSizeFullRange());
        var query = new Uri("evrilix://login?token=a%2Bb&name=Ann+Lee&flag").ParseQueryParameters();
        Assert.Equal("a+b", query["token"]);
        Assert.Equal("Ann Lee", query["name"]);
        Assert.Equal(string.Empty, query["flag"]);
        Assert.Equal("AQI=", new byte[] { 1, 2 }.ToBase64());
    }

    [Fact]
    public void FeedbackLosesControlCharactersPathsAndFirebaseKeyCharacters()
    {
        Assert.Equal("see <OBFUSCATED_PATH>", FeedbackSanitizationHelper.Sanitize("\u0007 see C:\\Users\\ann\\x.log\n"));
        Assert.Equal("a_b_c", FeedbackSanitizationHelper.ReplaceFirebaseForbiddenCharacters("a#b/c"));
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

    [Fact]
    public void LocalNodeInfoTravelsAsItsFileId()
    {
        var options = new JsonSerializerOptions { Converters = { new LocalNodeInfoConverter() } };
        LocalNodeInfo? info = new LocalNodeInfo { FileId = (FileId)42L };

        var json = JsonSerializer.Serialize(info, options);

        Assert.Equal("""{"FileId":42}""", json);
        Assert.Equal(info, JsonSerializer.Deserialize<LocalNodeInfo?>(json, options));
        Assert.Null(JsonSerializer.Deserialize<LocalNodeInfo?>("null", options));
        Assert.Throws<JsonException>(() => JsonSerializer.Deserialize<LocalNodeInfo>("""{"FileId":"x"}""", options));
    }

    [Fact]
    public async Task ReadThroughStreamsReportProgressAndHashTheContent()
    {
        var data = Encoding.ASCII.GetBytes("abc");
        var seen = new List<long>();
        await using var progress = new ProgressStream(new MemoryStream(data));
        using var _ = progress.Progress.Subscribe(seen.Add);
        await using var sha1 = new SHA1Stream(progress);
        var buffer = new byte[2];

        while (await sha1.ReadAsync(buffer) > 0)
            Assert.Empty(sha1.Hash);

        Assert.Equal([2L, 3L], seen);
        Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", sha1.Hash);
    }

    [Fact]
    public async Task ChunkedWritesReachTheActionInWholeBlocksThenTheRest()
    {
        var blocks = new List<string>();
        await using (var chunked = new ChunkedWriteStream(new ActionStream((b, o, c) => blocks.Add(Encoding.ASCII.GetString(b, o, c))), 4))
        {
            await chunked.WriteAsync(Encoding.ASCII.GetBytes("abcdef"));
            chunked.Write(Encoding.ASCII.GetBytes("ghij"));
            await chunked.FlushAsync();
            Assert.Equal(["abcd", "efgh"], blocks);
        }

        Assert.Equal(["abcd", "efgh", "ij"], blocks);
    }
}
