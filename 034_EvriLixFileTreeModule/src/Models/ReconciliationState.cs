using System;
using System.Collections.Generic;

namespace EvriLix.FileTreeModule.Models;

/// <summary>
/// Simple data holder for storing the state of each reconciliation iteration that will require to be kept around for later uses.
/// </summary>
public class ReconciliationState
{
    /// <summary>
    /// Holds the set of locally existing file identifiers.
    /// </summary>
    public required HashSet<Guid> LocallyExistingFileIds { get; init; }

    /// <summary>
    /// Count of locally existing files that have no content.
    /// </summary>
    public int DehydratedWithoutContent { get; set; }

    /// <summary>
    /// Count of locally existing files that have no content and will upload the contents of the file to the cloud in the next sync cycle.
    /// </summary>
    public int WithoutContentSetForReupload { get; set; }

    /// <summary>
    /// Holds the set of locally existing physical directories that have been created due to the deletion of files.
    /// </summary>
    public HashSet<string> CreatedDirectories { get; } = [];
}
