using System;
using System.Collections.Generic;
using EvriLix.CloudFilter;
using EvriLix.CloudFilter.CallbackHandlers;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.V4;
using Microsoft.Extensions.Logging.Abstractions;
using R3;
using Xunit;

namespace EvriLix.Tests;

public class CloudFilterTests
{
    private sealed class Callbacks : ICallbacksSource
    {
        public readonly Subject<CallbackData<FetchDataCallbackParameters>> Fetch = new();
        public readonly Subject<CallbackData<RenameCallbackParameters>> Rename = new();

        public Observable<CallbackData<FetchDataCallbackParameters>> FetchDataSource => Fetch;
        public Observable<CallbackData> CancelFetchDataSubject => Observable.Empty<CallbackData>();
        public Observable<CallbackData> DehydrateSubject => Observable.Empty<CallbackData>();
        public Observable<CallbackData> OpenSource => Observable.Empty<CallbackData>();
        public Observable<CallbackData<CloseCompletionCallbackParameters>> CloseSource => Observable.Empty<CallbackData<CloseCompletionCallbackParameters>>();
        public Observable<CallbackData<DeleteCallbackParameters>> DeleteSource => Observable.Empty<CallbackData<DeleteCallbackParameters>>();
        public Observable<CallbackData> DeleteCompletionSource => Observable.Empty<CallbackData>();
        public Observable<CallbackData<RenameCallbackParameters>> RenameSource => Rename;
        public Observable<CallbackData<RenameCompletionCallbackParameters>> RenameCompletionSource => Observable.Empty<CallbackData<RenameCompletionCallbackParameters>>();
        public Observable<CallbackData<ValidateDataCallbackParameters>> ValidateDataSource => Observable.Empty<CallbackData<ValidateDataCallbackParameters>>();
    }

    private sealed class Release : IRuntimeInformation
    {
        public bool IsDebug() => false;
        public bool IsQA() => false;
        public bool IsRC() => false;
        public bool IsProd() => true;
        public bool IsObfuscated() => true;
    }

    private static CallbackData<T> Callback<T>(CallbackType type, T parameters) => new()
    {
        CallbackType = type,
        FileId = (FileId)7L,
        Identity = default,
        Path = LocalPath.Parse(@"C:\EvriLix\a.txt"),
        ProcessInfo = new ProcessInfo { ProcessId = 1, SessionId = 1, PackageName = "", ImagePath = "" },
        ConnectionKey = 1,
        TransferKey = 2,
        RequestKey = 3,
        CorrelationVectorVersion = 0,
        CorrelationVector = [],
        Parameters = parameters,
    };

    [Fact]
    public void LockGuard_WhileLocked_WithholdsDataCallbacksAndPassesTheOthers()
    {
        var inner = new Callbacks();
        var journal = new RalveRiaJournalInfo { IsUnlocked = false };
        var guard = new CallbackLockGuard(inner, journal, new Release(), NullLogger<CallbackLockGuard>.Instance);
        var fetched = new List<CallbackData>();
        var renamed = new List<CallbackData>();
        using var a = guard.FetchDataSource.Subscribe(fetched.Add);
        using var b = guard.RenameSource.Subscribe(renamed.Add);

        // Locked: the fetch is answered (here the native answer fails and is logged) and withheld.
        inner.Fetch.OnNext(Callback(CallbackType.FetchData, new FetchDataCallbackParameters { RequiredFileOffset = 0, RequiredLength = 4096 }));
        inner.Rename.OnNext(Callback(CallbackType.Rename, new RenameCallbackParameters { TargetPath = LocalPath.Parse(@"C:\EvriLix\b.txt") }));
        Assert.Empty(fetched);
        Assert.Single(renamed);

        journal.IsUnlocked = true;
        inner.Fetch.OnNext(Callback(CallbackType.FetchData, new FetchDataCallbackParameters { RequiredFileOffset = 0, RequiredLength = 4096 }));
        Assert.Single(fetched);
    }

    [Fact]
    public void Mapper_Char129_RoundTripsTheBytesAndRejectsOtherLengths()
    {
        var bytes = new byte[129];
        new Random(3).NextBytes(bytes);

        Assert.Equal(bytes, bytes.ToChar129().ToByteArray());
        Assert.Throws<ArgumentException>(() => new byte[128].ToChar129());
    }
}
