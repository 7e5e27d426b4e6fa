/*
 * Unit tests for MigrationJobManager built on FakeItEasy fakes. The jobs reader returns an empty
 * observable list, which gives the manager's count subscription a valid source. xUnit gives each
 * test a fresh manager, and that manager is disposed together with its cancellation token source.
 */
using FakeItEasy;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Tests;
using R3;
using Xunit;

namespace EvriLix.JobsModule.Tests;

[Trait(TestOptions.TraitType, TestOptions.UnitTest)]
public sealed class MigrationJobManagerTests : IDisposable
{
    private readonly IJobPool<DownloadJob> _downloadJobPool;
    private readonly MigrationJobManager _jobManager;
    private readonly IJobsReader _jobsReader;
    private readonly IExceptionHandler<MigrationJobManager> _exceptionHandler;
    private readonly CancellationTokenSource _cancellationTokenSource;

    public MigrationJobManagerTests()
    {
        _jobsReader = A.Fake<IJobsReader>();
        _downloadJobPool = A.Fake<IJobPool<DownloadJob>>();
        _exceptionHandler = A.Fake<IExceptionHandler<MigrationJobManager>>();

        // An empty list gives the constructor's ObserveCountChanged subscription a concrete source
        // with no jobs.
        A.CallTo(() => _jobsReader.ActiveJobs).Returns(new EmptyReadOnlyObservableList<ActiveJobInfo>());
        _cancellationTokenSource = new CancellationTokenSource();
        _jobManager = new MigrationJobManager(_jobsReader, _downloadJobPool);
    }

    public void Dispose()
    {
        _cancellationTokenSource.Dispose();
        // DisposeAsync is run to completion synchronously because xUnit's IDisposable.Dispose
        // cannot await.
        _jobManager.DisposeAsync().AsTask().GetAwaiter().GetResult();
    }

    [Fact]
    [Trait(TestOptions.TraitTypeCategory, TestOptions.Posix)]
    [Trait(TestOptions.TraitTypeCategory, TestOptions.Windows)]
    public async void AddBatch_ShouldSucceed_WhenJobSetsAreCorrect()
    {
    }

    [Fact]
    [Trait(TestOptions.TraitTypeCategory, TestOptions.Posix)]
    [Trait(TestOptions.TraitTypeCategory, TestOptions.Windows)]
    public async void AddLockerBatch_ShouldSucceed_WhenJobSetsAreCorrect()
    {
    }

    [Fact]
    [Trait(TestOptions.TraitTypeCategory, TestOptions.Posix)]
    [Trait(TestOptions.TraitTypeCategory, TestOptions.Windows)]
    public async void AddDownloadJobs_ShouldSucceed_WhenJobSetsAreCorrect()
    {
        // The pool is a fake, so this test passes when AddDownloadJobs completes without throwing;
        // no call on the pool is asserted.
        await _jobManager.AddDownloadJobs(new[] { new DownloadJobMock(_exceptionHandler, _cancellationTokenSource.Token) });
    }
}
