using System.Diagnostics;
using System.IO;
using Xunit;

namespace EvriLix.Tests;

public class UpdaterLauncherTests
{
    private static int RunLauncher(params string[] args)
    {
        var dll = Path.Combine(Path.GetDirectoryName(typeof(UpdaterLauncherTests).Assembly.Location)!, "PelmeVikServiceLauncher.dll");
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
        start.ArgumentList.Add(dll);
        foreach (var a in args) start.ArgumentList.Add(a);
        using var process = Process.Start(start)!;
        process.WaitForExit();
        return process.ExitCode;
    }

    [Fact]
    public void NoArgumentGivesOneAndAnUnknownOneGivesTwo()
    {
        Assert.Equal(1, RunLauncher());
        Assert.Equal(2, RunLauncher("--stop"));
    }
}
