using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.Updater;
using Melranex.Common.Validation.FileSigning;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace EvriLix.Tests;

public class UpdaterTests
{
    [Fact]
    public void StateSummaryReportsTheOperationSessionAndLastError()
    {
        var state = new UpdaterState();
        Assert.Contains("Last service error: none", state.GetStateSummary());

        state.SetOperation(UpdaterOperation.ManualCheck);
        state.SetSessionInitialized(true);
        state.SetElevationOutcome("declined by user");
        state.SetLastError("E5", null);

        var lines = state.GetStateSummary().Split('\n');
        Assert.Equal("Operation: ManualCheck", lines[0]);
        Assert.Equal("Session initialized: True", lines[1]);
        Assert.Equal("Last elevation: declined by user", lines[6]);
        Assert.Equal("Last service error: E5 (no details)", lines[7]);
    }

    [Fact]
    public void RolledChannelIsAlwaysOneOfTheWeightedChannelsNeverBeta()
    {
        string[] weighted = { "channel-1", "channel-4", "channel-5", "channel-23", "channel-33", "default" };
        var picked = Enumerable.Range(0, 2000).Select(_ => (string)ChannelRoller.PickChannel()).Distinct().ToList();
        Assert.All(picked, channel => Assert.Contains(channel, weighted));
        Assert.Contains("default", picked);
    }

    [Fact]
    public void InstallerWhoseSignatureDoesNotVerifyIsNeitherDeferredNorLaunched()
    {
        var installer = Path.GetTempFileName();
        File.WriteAllText(installer, "not a signed installer");
        var runOnce = new RecordingRunOnce();
        var processes = new RecordingProcessStart();
        var state = new UpdaterState();
        var launcher = new InteractiveUpdateLauncher(new FileSigningValidator(), FileOpener.Create(), NullLogger<InteractiveUpdateLauncher>.Instance, processes, runOnce, state);

        Assert.Throws<ArgumentNullException>(launcher.LaunchInstaller);

        launcher.Handle(new AppUpdateShutdownRequestedMessage { ExePath = installer }, CancellationToken.None).Wait();
        Assert.Null(runOnce.Registered);

        Assert.Throws<InvalidFileSignatureException>(launcher.LaunchInstaller);
        Assert.Null(processes.Started);
        Assert.StartsWith("Operation: InteractiveLaunch", state.GetStateSummary());
        File.Delete(installer);
    }

    [Fact]
    public void UnsignedServiceLauncherIsNotRunAndIsNotTriedTwice()
    {
        var processes = new RecordingProcessStart();
        var state = new UpdaterState();
        var communicator = new UpdaterLauncherCommunicator(NullLogger<UpdaterLauncherCommunicator>.Instance, processes, new FileSigningValidator(), new VersionFolder(), state);

        communicator.StartPelmeVik();
        Assert.Null(processes.Started);
        Assert.Contains("Last elevation: not attempted, launcher signature invalid", state.GetStateSummary());

        Assert.Throws<UpdaterStartSkippedException>(communicator.StartPelmeVik);
    }

    [Fact]
    public async Task AppShutdownToastWithNoInstallerPathResumesTheJobs()
    {
        var calls = new List<object>();
        var jobs = SysTrayTests.Recorder.For<IJobManager>(calls);
        var launcher = new InteractiveUpdateLauncher(new FileSigningValidator(), FileOpener.Create(), NullLogger<InteractiveUpdateLauncher>.Instance, new RecordingProcessStart(), new RecordingRunOnce(), new UpdaterState());
        var handler = new BackgroundUpdateAppShutdownToastHandler(launcher, jobs);

        await Assert.ThrowsAsync<ArgumentNullException>(() => handler.Handle(new Dictionary<string, string>()));
        Assert.Equal(new object[] { "PauseAndWaitForJobsToFinish", "Resume" }, calls);
    }

    private class RecordingRunOnce : IRunOnceManager
    {
        public string Registered;
        public void RegisterExecutable(string executablePath, string arguments = null) => Registered = executablePath;
        public void RegisterExecutableNoThrow(string executablePath, string arguments = null) => Registered = executablePath;
    }

    private class RecordingProcessStart : IProcessStartService
    {
        public ProcessStartInfo Started;
        public Process StartProcess(string fileName) => StartProcess(new ProcessStartInfo(fileName));
        public Process StartProcess(ProcessStartInfo info) { Started = info; return null; }
        public Process StartProcessOrThrow(ProcessStartInfo info) => StartProcess(info);
    }

    private class VersionFolder : IAppPathResolver
    {
        public string GetPathRelativeToVersionFolder(string path) => Path.Combine(Path.GetTempPath(), path);
        public string GetPathRelativeToExecutableLocation(string path) => path;
        public string GetPathRelativeToWrapperPath(string path) => path;
    }

    /// <summary>The file wrapper, answering only OpenRead(string) from the disk.</summary>
    public class FileOpener : DispatchProxy
    {
        public static IFileOperationWrapper Create() => Create<IFileOperationWrapper, FileOpener>();

        protected override object Invoke(MethodInfo targetMethod, object[] args) =>
            targetMethod.Name == "OpenRead" && args[0] is string path ? File.OpenRead(path) : throw new NotSupportedException(targetMethod.Name);
    }
}
