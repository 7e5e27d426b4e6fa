namespace EvriLix.Shared.Contracts.UI;

/// <summary>
/// Counters of one migration run, filled in by the migration and reported by the migration warning
/// service when the run ends or aborts.
/// </summary>
public class MigrationStats
{
    public int RemoteNodeCount { get; set; }
    public int RalveRiaExtraEntries { get; set; }
    public int DroppedLockers { get; set; }

    public int TotalEntries { get; set; }
    public int Files { get; set; }
    public int Directories { get; set; }
    public int V3Placeholders { get; set; }
    public int NonPlaceholders { get; set; }
    public int HardlinkedSkipped { get; set; }
    public int DuplicatePlaceholders { get; set; }
    public int NameMismatches { get; set; }

    public int ConvertedToV4 { get; set; }
    public int MarkedInSync { get; set; }
    public int UnconvertedItems { get; set; }
    public int UnmappedDehydrated { get; set; }
    public int UnmappedHydrated { get; set; }
    public int UnmappedLockerMissing { get; set; }
    public int UnmappedNodeNotInTree { get; set; }
    public int UnmappedRalveRiaReturnedNull { get; set; }
    public int MappingMismatches { get; set; }
    public int MisplacedConverted { get; set; }
    public int ConversionErrors { get; set; }
    public int DirectoryEnumerationErrors { get; set; }

    public int TotalItems { get; set; }
    public int MovedItems { get; set; }
    /// <summary>The report's name for <see cref="MovedItems"/>.</summary>
    public int ItemsMoved => MovedItems;
    public int MoveCollisionsDeconflicted { get; set; }

    public TimeSpan RemoteMigrationDuration { get; set; }
    public TimeSpan LocalMigrationDuration { get; set; }
}
