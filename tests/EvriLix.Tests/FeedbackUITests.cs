using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvriLix.Core.Contracts.Feedback;
using EvriLix.Core.Functional;
using EvriLix.Core.Wrappers.Interface;
using EvriLix.FeedbackUI.Services.Nps;
using Xunit;

namespace EvriLix.Tests;

public class FeedbackUITests
{
    private sealed class Clock : IDateTimeProvider
    {
        public DateTime UtcNow { get; init; }
        public DateTime Now => UtcNow.ToLocalTime();
    }

    private sealed class NpsStore : INpsManagementGrpcService
    {
        public long? NextNpsTime;
        public int? CloseCount;
        public readonly List<string> Calls = new();

        public Task<long?> GetNextNpsTime() => Task.FromResult(NextNpsTime);
        public Task<Result> CreateNextNpsTime(long nextNpsTime) { Calls.Add("CreateNextNpsTime"); NextNpsTime = nextNpsTime; return Task.FromResult(Result.Ok()); }
        public Task<Result> UpdateNextNpsTime(long nextNpsTime) { Calls.Add("UpdateNextNpsTime"); NextNpsTime = nextNpsTime; return Task.FromResult(Result.Ok()); }
        public Task<int?> GetNpsCloseCount() => Task.FromResult(CloseCount);
        public Task<Result> CreateNpsCloseCount(int npsCloseCount) { Calls.Add("CreateNpsCloseCount"); CloseCount = npsCloseCount; return Task.FromResult(Result.Ok()); }
        public Task<Result> UpdateNpsCloseCount(int npsCloseCount) { Calls.Add("UpdateNpsCloseCount"); CloseCount = npsCloseCount; return Task.FromResult(Result.Ok()); }
    }

    private static long Ms(int year, int month, int day, int hour = 0) =>
        new DateTimeOffset(year, month, day, hour, 0, 0, TimeSpan.Zero).ToUnixTimeMilliseconds();

    [Fact]
    public async Task AskMeLaterPostponesTheNpsFormAWeekThenToTheUpcomingQuarter()
    {
        var store = new NpsStore();
        var rules = new NpsRulesService(new Clock { UtcNow = new DateTime(2025, 12, 5, 10, 0, 0, DateTimeKind.Utc) }, store);

        await rules.SetNpsRulesOnAskMeLater();
        Assert.Equal(Ms(2025, 12, 12, 10), store.NextNpsTime);
        Assert.Equal(1, store.CloseCount);
        Assert.Contains("CreateNpsCloseCount", store.Calls);

        await rules.SetNpsRulesOnAskMeLater();
        Assert.Equal(Ms(2026, 3, 1), store.NextNpsTime);
        Assert.Equal(0, store.CloseCount);
    }

    [Fact]
    public async Task AWeeksDelayPastTheQuartersFirstMonthGoesToTheUpcomingQuarterKeepingTheCount()
    {
        var store = new NpsStore { CloseCount = 0 };
        var rules = new NpsRulesService(new Clock { UtcNow = new DateTime(2025, 12, 28, 10, 0, 0, DateTimeKind.Utc) }, store);

        await rules.SetNpsRulesOnAskMeLater();

        Assert.Equal(Ms(2026, 3, 1), store.NextNpsTime);
        Assert.Equal(new[] { "UpdateNextNpsTime" }, store.Calls);
    }

    [Fact]
    public async Task FirstRulesAndASubmissionScheduleTheQuarterAfterTheUpcomingOne()
    {
        var store = new NpsStore();
        var rules = new NpsRulesService(new Clock { UtcNow = new DateTime(2026, 1, 20, 8, 0, 0, DateTimeKind.Utc) }, store);

        await rules.InitNpsRules();
        Assert.Equal(Ms(2026, 6, 1), store.NextNpsTime);
        Assert.Equal(new[] { "CreateNextNpsTime", "CreateNpsCloseCount" }, store.Calls);

        store.CloseCount = 1;
        await rules.SetNpsRulesOnSubmit();
        Assert.Equal(Ms(2026, 6, 1), store.NextNpsTime);
        Assert.Equal(0, store.CloseCount);
    }
}
