using System.Linq;
using EvriLix.Updater;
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
}
