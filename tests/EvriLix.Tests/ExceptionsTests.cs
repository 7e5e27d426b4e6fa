using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Autofac;
using EvriLix.Exceptions;
using EvriLix.Logging;
using EvriLix.Shared.Contracts;
using Microsoft.Extensions.Logging;
using Xunit;

namespace EvriLix.Tests;

/// <summary>
/// IExceptionHandler as ExceptionsModule registers it, with a recording Bugsnag logger and app restarter.
/// </summary>
[Collection("Logging")]
public class ExceptionsTests
{
    private sealed class BugsnagRecorder : IBugsnagErrorLogger
    {
        public readonly List<string> Calls = new();
        public void Init() { }
        public void Error(Exception ex, string callsite = null) => Calls.Add($"Error {ex.GetType().Name} {callsite}");
        public void Warning(Exception ex, string callsite = null) => Calls.Add($"Warning {ex.GetType().Name} {callsite}");
        public void Info(Exception ex, string callsite = null) => Calls.Add($"Info {ex.GetType().Name} {callsite}");
        public void Unhandled(Exception ex, string callsite = null) => Calls.Add($"Unhandled {ex.GetType().Name} {callsite}");
        public bool StopDelivery() => true;
        public bool FlushReports(TimeSpan timeout) { Calls.Add("Flush"); return true; }
    }

    private sealed class RestartRecorder : IAppRestarter
    {
        public readonly List<string> Restarts = new();
        public void RequestRestart(params string[] args) => throw new InvalidOperationException("only the post-error restart is expected");
        public void RequestRestartPostError(params string[] args) => Restarts.Add(string.Join(" ", args));
    }

    private readonly BugsnagRecorder _bugsnag = new();
    private readonly RestartRecorder _restarter = new();
    private readonly IContainer _container;

    public ExceptionsTests()
    {
        LoggerConfigurer.ConfigureLogger();
        var builder = new ContainerBuilder();
        builder.RegisterModule<ExceptionsModule.V4>();
        builder.RegisterInstance(LoggerProvider.CreateLoggerFactory()).As<ILoggerFactory>();
        builder.RegisterGeneric(typeof(Logger<>)).As(typeof(ILogger<>));
        builder.RegisterInstance(_bugsnag).As<IBugsnagErrorLogger>();
        builder.RegisterInstance(_restarter).As<IAppRestarter>();
        _container = builder.Build();
    }

    private static Exception Thrown(Exception exception)
    {
        try { throw exception; } catch (Exception e) { return e; }
    }

    [Fact]
    public void ErrorIsReportedWithoutRestart()
    {
        _container.Resolve<IExceptionHandler>().HandleAsError(Thrown(new InvalidOperationException("sync failed")), "Sync failed.");

        Assert.Equal(new[] { "Error InvalidOperationException " }, _bugsnag.Calls);
        Assert.Empty(_restarter.Restarts);
    }

    [Fact]
    public void CriticalIsReportedAsUnhandledFlushedThenRestarts()
    {
        _container.Resolve<IExceptionHandler>().HandleAsCritical(Thrown(new AggregateException(new OutOfMemoryException())));

        Assert.Equal(new[] { "Unhandled AggregateException ", "Flush" }, _bugsnag.Calls);
        Assert.Equal(new[] { "PostCrash PostOutOfMemory" }, _restarter.Restarts);
    }

    [Fact]
    public void CriticalErrorIsReportedAsUnhandledWithoutRestart()
    {
        // As the App's start reports a damaged install: the user has already seen a message box.
        _container.Resolve<IExceptionHandler>().HandleAsError(Thrown(new DllNotFoundException("'a.dll'")), "Fatal.", critical: true);

        Assert.Equal(new[] { "Unhandled DllNotFoundException " }, _bugsnag.Calls);
        Assert.Empty(_restarter.Restarts);
    }

    [Fact]
    public void ComponentHandlerTagsItsTypeAsSource()
    {
        _container.Resolve<IExceptionHandler<ExceptionsTests>>().HandleAsWarning(Thrown(new TimeoutException()));

        Assert.Equal(new[] { $"Warning TimeoutException {typeof(ExceptionsTests).FullName}" }, _bugsnag.Calls);
    }

    [Fact]
    public void CancellationsAndDebugAreNeverReported()
    {
        var handler = _container.Resolve<IExceptionHandler>();

        handler.HandleAsCritical(new TaskCanceledException());
        handler.HandleAsError(new OperationCanceledException());
        handler.HandleAsDebug(Thrown(new InvalidOperationException()));

        Assert.Empty(_bugsnag.Calls);
        Assert.Empty(_restarter.Restarts);
    }
}
