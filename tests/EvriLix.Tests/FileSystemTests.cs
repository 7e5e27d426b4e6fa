using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging.Abstractions;
using EvriLix.FileSystem;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using R3;
using Xunit;

namespace EvriLix.Tests;

public class FileSystemTests
{
    public class NoHandler : DispatchProxy
    {
        protected override object Invoke(MethodInfo targetMethod, object[] args) => null;
    }

    private sealed class Changes(Observable<FileChangeModel> changes) : IFileSystemChangeSource
    {
        public Observable<FileChangeModel> ChangesObservable => changes;
    }

    private sealed class Reconciliation(Observable<ReconciliationPeriod> periods) : IReconciliationProgressSource
    {
        public Observable<ReconciliationPeriod> ReconciliationProgressObservable => periods;
    }

    private sealed class SystemTime : ITimeProvidersSource
    {
        public TimeProvider Default => TimeProvider.System;
        public TimeProvider Dispatcher => TimeProvider.System;
    }

    [Fact]
    public async Task ChangesAggregator_TurnsABurstIntoOneRequestPerFile_AndDropsAFileMadeAndDeleted()
    {
        var changes = new Subject<FileChangeModel>();
        var periods = new ReactiveProperty<ReconciliationPeriod>(new ReconciliationPeriod { Start = DateTimeOffset.MinValue, End = DateTimeOffset.MinValue });
        var aggregator = new FileSystemChangesAggregator(
            () => Array.Empty<IFileChangeFilter>(),
            new Changes(changes),
            new Reconciliation(periods),
            new SystemTime(),
            NullLogger<FileSystemChangesAggregator>.Instance,
            DispatchProxy.Create<IExceptionHandler<FileSystemChangesAggregator>, NoHandler>());
        var result = new TaskCompletionSource<FileAggregationResult>();
        using var subscription = aggregator.FileAggregationResultObservable.Subscribe(r => result.TrySetResult(r));

        changes.OnNext(new FileChangeModel(@"C:\root\temp.txt", string.Empty, FileChangeType.Created));
        changes.OnNext(new FileChangeModel(@"C:\root\report.txt", string.Empty, FileChangeType.Created));
        changes.OnNext(new FileChangeModel(@"C:\root\report.txt", string.Empty, FileChangeType.Changed));
        changes.OnNext(new FileChangeModel(@"C:\root\temp.txt", string.Empty, FileChangeType.Deleted));

        // The burst is flushed once it has been quiet for the aggregator's three seconds.
        var aggregated = await result.Task.WaitAsync(TimeSpan.FromSeconds(20));

        var request = Assert.Single(aggregated.AggregatedFileChanges);
        Assert.Equal(FileOperation.AddFile, request.OperationType);
        Assert.Equal(@"C:\root\report.txt", request.FilePath);
        Assert.Empty(aggregated.FilteredOutFileChanges);
    }

    [Fact]
    public void JournalReasons_FoldIntoTheWatchersChangeTypes()
    {
        // The close bit and an old-name record count for nothing; a basic-info change is an attribute change.
        Assert.Equal(FileJournalChangeType.Renamed | FileJournalChangeType.AttributesChanged,
            ChangeJournalHelpers.MapChangesEnum(JournalChangeReason.RenameOldName | JournalChangeReason.RenameNewName | JournalChangeReason.BasicInfoChange | JournalChangeReason.Close));
        Assert.Equal(FileJournalChangeType.NoChange, ChangeJournalHelpers.MapChangesEnum(JournalChangeReason.RenameOldName));
        // Any content bit left over marks a data change.
        Assert.Equal(FileJournalChangeType.Created | FileJournalChangeType.Data,
            ChangeJournalHelpers.MapChangesEnum(JournalChangeReason.FileCreate | JournalChangeReason.DataExtend));
        Assert.Equal(FileJournalChangeType.LinkChanged, ChangeJournalHelpers.MapChangesEnum(JournalChangeReason.ReparsePointChange));
    }
}
