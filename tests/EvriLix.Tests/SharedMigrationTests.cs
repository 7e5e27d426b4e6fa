using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.UI;
using EvriLix.Shared.Data;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;
using IMigrationWarningService = EvriLix.Shared.Contracts.IMigrationWarningService;

namespace EvriLix.Tests;

/// <summary>
/// 029: the migration of the sync root to V4: the state check that decides whether it runs, the
/// move of the items under the root, and V3's periodic check for a switch into it.
/// </summary>
public class SharedMigrationTests
{
    /// <summary>Records the calls and answers each from Reply by method name; unanswered value types get their default.</summary>
    public class Answering : DispatchProxy
    {
        public List<(string Name, object[] Args)> Calls;
        public Func<string, object[], object> Reply;

        public static T For<T>(List<(string Name, object[] Args)> calls, Func<string, object[], object> reply) where T : class
        {
            var proxy = Create<T, Answering>();
            ((Answering)(object)proxy).Calls = calls;
            ((Answering)(object)proxy).Reply = reply;
            return proxy;
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            Calls.Add((method.Name, args));
            var type = method.ReturnType;
            return Reply(method.Name, args)
                   ?? (type == typeof(Task) ? Task.CompletedTask : type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null);
        }
    }

    [Fact]
    public async Task RootItemMover_MovesThePlaceholdersUnderTheRootToTheDestination_AndLeavesTheDestination()
    {
        var calls = new List<(string Name, object[] Args)>();
        var root = LocalPath.Parse(@"C:\locker");
        var destination = root.Combine("My Files");
        var files = Answering.For<IFileOperationWrapper>(calls, (name, args) => name switch
        {
            "EnumerateDirectories" when args[0] is LocalPath => new[] { destination, root.Combine("Lockers") },
            "EnumerateFiles" when args[0] is LocalPath => new[] { root.Combine("report.txt") },
            _ => null,
        });
        var cloudFilter = Answering.For<ICloudFilterApi>(calls, (name, args) => name == "HasCloudTag" ? true : null);
        var mover = new RootItemMover(cloudFilter, files, Answering.For<IMigrationWarningService>(calls, (_, _) => null), NullLogger<RootItemMover>.Instance);
        var stats = new MigrationStats { TotalItems = 2 };

        await mover.Run(root, null, destination, stats, _ => { }, CancellationToken.None);

        Assert.Equal([("MoveDir", root.Combine("Lockers"), destination.Combine("Lockers")), ("Move", root.Combine("report.txt"), destination.Combine("report.txt"))],
            calls.Where(c => c.Name is "MoveDir" or "Move").Select(c => (c.Name, (LocalPath)c.Args[0], (LocalPath)c.Args[1])));
        Assert.Equal(2, stats.MovedItems);
    }

    [Fact]
    public async Task MigrationService_AnOutdatedAppRevertsToLegacyAndRestarts_WithoutMigrating()
    {
        var calls = new List<(string Name, object[] Args)>();
        object Reply(string name, object[] args) => name switch
        {
            "GetMigrationState" => Task.FromResult(MigrationState.AppOutdated),
            "get_User" => RuntimeHelpers.GetUninitializedObject(typeof(User)),
            _ => null,
        };
        var parameters = typeof(MigrationService).GetConstructors()[0].GetParameters();
        var arguments = parameters.Select(p => p.ParameterType.IsInterface && !p.ParameterType.IsGenericType
            ? typeof(Answering).GetMethod(nameof(Answering.For))!.MakeGenericMethod(p.ParameterType).Invoke(null, [calls, (Func<string, object[], object>)Reply])
            : p.ParameterType.IsInterface ? null : RuntimeHelpers.GetUninitializedObject(p.ParameterType)).ToArray();
        arguments[Array.FindIndex(parameters, p => p.Name == "logger")] = NullLogger<MigrationService>.Instance;
        arguments[Array.FindIndex(parameters, p => p.Name == "exceptionHandler")] = Answering.For<IExceptionHandler<MigrationService>>(calls, (_, _) => null);
        var service = (MigrationService)Activator.CreateInstance(typeof(MigrationService), arguments);

        await service.StartMigration(CancellationToken.None);

        var legacy = Assert.Single(calls, c => c.Name == "SetAppRuntimeMode");
        Assert.Equal(AppRuntimeMode.Legacy, legacy.Args[0]);
        Assert.Contains(calls, c => c.Name == "RequestRestart");
        Assert.DoesNotContain(calls, c => c.Name is "Disable" or "GetRootPath");
    }

    /// <summary>A clock whose timers fire only when the test says so.</summary>
    private sealed class ManualTimers : TimeProvider, ITimeProvidersSource, ITimer
    {
        public readonly List<(TimerCallback Callback, object State)> Timers = new();

        public TimeProvider Default => this;

        public TimeProvider Dispatcher => this;

        public override ITimer CreateTimer(TimerCallback callback, object state, TimeSpan dueTime, TimeSpan period)
        {
            Timers.Add((callback, state));
            return this;
        }

        public bool Change(TimeSpan dueTime, TimeSpan period) => true;

        public void Dispose() { }

        public ValueTask DisposeAsync() => ValueTask.CompletedTask;
    }

    [Fact]
    public async Task V3_BackgroundChecker_OnASwitchToMigration_StopsTheWork_AndRestartsOnceNoJobIsLeft()
    {
        Assert.Equal(new[] { "IsMigrationDisabled", "CheckForModeSwitch", "Disable", "Pause", "Disable", "get_JobsCount", "ResolveModeAndRestartIfNeeded" },
            await RunDrainedSwitch(restarts: true, lastCall: "ResolveModeAndRestartIfNeeded"));
    }

    [Fact]
    public async Task V3_BackgroundChecker_WhenTheSwitchIsNoLongerNeededOnceDrained_ResumesTheWork()
    {
        Assert.Equal(new[] { "ResolveModeAndRestartIfNeeded", "Enable", "Resume" },
            (await RunDrainedSwitch(restarts: false, lastCall: "Resume")).SkipWhile(n => n != "ResolveModeAndRestartIfNeeded"));
    }

    private static async Task<string[]> RunDrainedSwitch(bool restarts, string lastCall)
    {
        var calls = new List<(string Name, object[] Args)>();
        T Fake<T>(Func<string, object[], object> reply = null) where T : class => Answering.For<T>(calls, reply ?? ((_, _) => null));
        var time = new ManualTimers();
        var builder = new ContainerBuilder();
        builder.RegisterModule<SharedModule.V3>();
        builder.RegisterInstance(NullLoggerFactory.Instance).As<ILoggerFactory>();
        builder.RegisterGeneric(typeof(Logger<>)).As(typeof(ILogger<>));
        builder.RegisterInstance(time).As<ITimeProvidersSource>();
        builder.RegisterInstance(Fake<IMigrationModeResolver>((name, _) => name switch
        {
            "CheckForModeSwitch" => Task.FromResult<AppRuntimeMode?>(AppRuntimeMode.Migration),
            "ResolveModeAndRestartIfNeeded" => Task.FromResult(restarts),
            _ => null,
        }));
        builder.RegisterInstance(Fake<IJobManager>());
        builder.RegisterInstance(Fake<IReconcileInitiator>());
        builder.RegisterInstance(Fake<IAppSettingsRepository>());
        builder.RegisterInstance(Fake<IExceptionHandler<MigrationModeBackgroundChecker>>());
        using var container = builder.Build();

        container.Resolve<IMigrationModeBackgroundChecker>().Start();
        var (tick, state) = Assert.Single(time.Timers);
        tick(state);
        for (var i = 0; i < 100 && !calls.Any(c => c.Name == lastCall); i++) await Task.Delay(20);

        return calls.Select(c => c.Name).ToArray();
    }
}
