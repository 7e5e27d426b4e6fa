using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using EvriLix.Cloud.Queue.Commands;
using EvriLix.Cloud.RalveRia.Contracts;
using EvriLix.Cloud.RalveRia.Handlers.Abstract;
using EvriLix.Cloud.RalveRia.Utils;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;
using EvriLix.Logging.Interfaces;
using Xunit;

namespace EvriLix.Tests;

/// <summary>
/// 049: a cloud locker's delete (the remote delete, retried, before the local record goes) and the sync core's
/// results as the error helper makes them.
/// </summary>
public class CloudTests
{
    /// <summary>
    /// Records the calls made through an interface and answers them through Answer.
    /// </summary>
    public class Calls : DispatchProxy
    {
        public List<string> Names { get; } = new();

        public Func<string, object> Answer { get; set; } = _ => null;

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            Names.Add(targetMethod.Name);
            return Answer(targetMethod.Name);
        }
    }

    private static T Fake<T>(out Calls calls, Func<string, object> answer = null) where T : class
    {
        var fake = DispatchProxy.Create<T, Calls>();
        calls = (Calls)(object)fake;
        calls.Answer = answer ?? (_ => null);
        return fake;
    }

    private static async Task<(bool Success, int Attempts, List<string> LockerCalls)> DeleteWith(params bool[] attempts)
    {
        int attempt = 0;
        var deleteHandler = Fake<IDeleteLockerHandler>(out _, _ => Task.FromResult(new RalveRiaResult { Success = attempts[attempt++] }));
        var lockerManager = Fake<ILockerManager>(out var lockerCalls);
        var handler = new LockerDeleteCommandHandler(deleteHandler, lockerManager, Fake<IMelranexLogger>(out _), Fake<INLCoreErrorReporter>(out _));
        var locker = new Locker(Guid.NewGuid(), LockerType.Cloud, @"C:\Lockers\Photos.evl", DateTime.Now, 1, 3, AclEnum.Owner);

        var result = await handler.DeleteLocker(locker);
        return (result.Success, attempt, lockerCalls.Names);
    }

    [Fact]
    public async Task A_locker_is_removed_locally_once_the_cloud_has_deleted_it_retrying_a_failed_attempt()
    {
        var (success, attempts, lockerCalls) = await DeleteWith(false, true);

        Assert.True(success);
        Assert.Equal(2, attempts);
        Assert.Equal(new[] { nameof(ILockerManager.RemoveLocker) }, lockerCalls);
    }

    [Fact]
    public async Task A_locker_that_the_cloud_would_not_delete_is_kept_after_three_attempts()
    {
        var (success, attempts, lockerCalls) = await DeleteWith(false, false, false, true);

        Assert.False(success);
        Assert.Equal(3, attempts);
        Assert.Empty(lockerCalls);
    }

    [Fact]
    public void The_core_reports_success_by_giving_no_error_and_failure_with_its_code()
    {
        var helper = new RalveRiaErrorHelper();

        Assert.True(helper.ConvertToRalveRiaResult(null).Success);
        var failed = helper.ConvertToRalveRiaResult(new ralveria_bridge.ErrorInfo(102020, "checksum"));
        Assert.False(failed.Success);
        Assert.Equal(102020, failed.Error.Code);
        Assert.True(helper.IsChecksumError(failed.Error.Code));
    }
}
