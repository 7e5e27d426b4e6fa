using System.Collections.Immutable;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using Xunit;

namespace EvriLix.Tests;

public class SharedContractsTests
{
    private static readonly FileId Root = new(1), Folder = new(2), Sub = new(3), Outside = new(4);

    private static FileIdCacheView View(FileIdCacheGaps gaps, params (FileId Id, FileIdState State, FileId Parent)[] entries) =>
        new(entries.ToImmutableDictionary(e => e.Id, e => new FileIdResolution(e.State, e.Parent)), ImmutableArray<FileId>.Empty, gaps);

    [Fact]
    public void A_directory_whose_live_chain_reaches_the_self_parented_root_is_under_the_sync_root()
    {
        var view = View(FileIdCacheGaps.None,
            (Root, FileIdState.Live, Root), (Folder, FileIdState.Live, Root), (Sub, FileIdState.Live, Folder));

        Assert.True(view.IsComplete);
        Assert.True(view.IsUnderSyncRoot(Sub));
        Assert.Equal(new FileIdResolution(FileIdState.Live, Folder), view.Resolve(Sub));
    }

    [Fact]
    public void A_chain_with_an_unknown_or_moved_out_link_or_a_cycle_is_not_under_the_sync_root()
    {
        var view = View(FileIdCacheGaps.None,
            (Root, FileIdState.Live, Root), (Folder, FileIdState.MovedOutside, Root), (Sub, FileIdState.Live, Folder),
            (Outside, FileIdState.Live, new FileId(99)), (new FileId(5), FileIdState.Live, new FileId(6)), (new FileId(6), FileIdState.Live, new FileId(5)));

        Assert.False(view.IsUnderSyncRoot(Sub));
        Assert.False(view.IsUnderSyncRoot(Outside));
        Assert.False(view.IsUnderSyncRoot(new FileId(5)));
        Assert.Equal(FileIdResolution.Unknown, view.Resolve(new FileId(42)));
    }

    [Fact]
    public void Only_gaps_that_can_hide_content_count_as_a_content_gap()
    {
        Assert.True(FileIdCacheView.NotBuilt.HasContentGap);
        Assert.False(FileIdCacheView.NotBuilt.IsUnderSyncRoot(Root));

        var trimmed = View(FileIdCacheGaps.JournalTrimmed, (Root, FileIdState.Live, Root));
        Assert.False(trimmed.IsComplete);
        Assert.False(trimmed.HasContentGap);
        Assert.True(View(FileIdCacheGaps.PendingSubtree).HasContentGap);
    }
}
