/*
 * Reads the volume's change journal from the sync root's last scanned position, links each file ID
 * to its current and past parents, and shows a text report for every node reachable from a root.
 * CreateGraph reads the sync root's stored USN and file ID and passes them to Watch, which does
 * all the work. Watch first builds nodes from journal entries, then walks from the root through
 * children and past children, then finds each kept node's path by opening it by file ID. The node
 * dictionary is replaced on each Watch call, but the waiting-parent dictionary is a field that
 * Watch does not reset.
 */
using System.Diagnostics;
using System.Text;
using System.Windows;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.FileSystem;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Data;
using EvriLix.Shared.Utility.Handles;

namespace EvriLix.FileSystem.ChangeJournal;

internal class JournalDebugger : IJournalDebugger
{
  private readonly ISyncRootPathProvider _pathProvider;
  private readonly ICloudFilterApiV4 _cloudFilterApi;
  private readonly ILogger<JournalDebugger> _logger;
  private readonly IFileOperationWrapper _fileOperationWrapper;

  /// <summary>
  /// Holds, per parent ID that has no node yet, the IDs of files that moved away from it; a node
  /// created later for that ID takes the list as its past children and the entry is removed.
  /// </summary>
  private readonly Dictionary<FileId, List<FileId>> _pastChildrenWaitingForParent = new();
  private Dictionary<FileId, JournalNode> _journalNodes = new ();

  public JournalDebugger(ISyncRootPathProvider pathProvider,
                         ICloudFilterApiV4 cloudFilterApi,
                         ILogger<JournalDebugger> logger,
                         IFileOperationWrapper fileOperationWrapper)
  {
    _pathProvider = pathProvider;
    _cloudFilterApi = cloudFilterApi;
    _logger = logger;
    _fileOperationWrapper = fileOperationWrapper;
  }

  /// <summary>
  /// Rebuilt from the whole dictionary on each access, so every new node costs a full pass over the
  /// nodes already stored.
  /// </summary>
  private ILookup<FileId, JournalNode> LookupByParent => _journalNodes.ToLookup(kv => kv.Value.ParentId, kv => kv.Value);

  public void CreateGraph()
  {
    using var syncRootDirectoryHandle = new SafeWin32FileHandle(_pathProvider.GetRootPath(), DesiredAccess.None,
                                                                share: FileShare.Read | FileShare.Write | FileShare.Delete, useAsync: true);
    var syncRootInfo = _cloudFilterApi.GetStandardSyncRootInfo(syncRootDirectoryHandle);
    try
    {
      Watch(syncRootInfo.SyncRootIdentity.LastScannedJournalId, syncRootInfo.SyncRootIdentity.LastScannedUsn, syncRootInfo.SyncRootFileId, watchRecursive: true);
    }
    catch (Exception e)
    {
      // Any exception from Watch ends in a message box instead of reaching the caller.
      MessageBox.Show($"Something went wrong: {e}");
    }
  }

  public void Watch(ulong journalId, Usn startingUsn, FileId root, bool watchRecursive)
  {
    using var volumeHandle = _pathProvider.GetSyncRootDriveHandle();
    var changeJournalAccess = new ChangeJournalAccess(volumeHandle);
    using var directoryHandle = new SafeWin32FileHandle(_pathProvider.GetRootPath(), DesiredAccess.None,
                                                                share: FileShare.Read | FileShare.Write | FileShare.Delete, useAsync: true);
    Usn usnToTake = startingUsn;
    // A stored USN below FirstUSN means the records after it were already dropped from the
    // journal; reading starts at FirstUSN instead and the report is flagged, e.g. stored 500 with
    // FirstUSN 800 reads from 800.
    var startingHasError = startingUsn < changeJournalAccess.Data.FirstUSN;
    if (startingHasError)
      usnToTake = changeJournalAccess.Data.FirstUSN;
    
    var changeEntries = changeJournalAccess.GetEntries(usnToTake,
                                                       ChangeReason.All,
                                                       outstandingOperations: true,
                                                       timeout: TimeSpan.FromMinutes(1));

    _journalNodes = new Dictionary<FileId, JournalNode>(10000);
    var prunedDictionary = new Dictionary<FileId, JournalNode>();

    var stopwatch = Stopwatch.StartNew();
    var i = 0;
    foreach (var entry in changeEntries)
    {
      // Counts every entry, including records skipped below, so the reported total can exceed the
      // node count.
      i++;
      if (entry is not ChangeJournalEntryVersion2or3 journalEntry)
        continue;
      
      // For a known file, the reason is appended; when its parent ID differs, the old parent goes
      // into PastParents and the file moves from the old parent's Children to its PastChildren, or
      // is queued until that parent appears.
      if (_journalNodes.TryGetValue(journalEntry.ReferenceNumber, out var node))
      {
        node.Changes.Add(journalEntry.Reason);
        // Runs even when the parent is unchanged; Children is a set, so repeats do not grow it.
        if (_journalNodes.TryGetValue(journalEntry.ParentReferenceNumber, out var newParentNode))
        {
          newParentNode.Children.Add(journalEntry.ReferenceNumber);
        }
        var oldParentId = node.ParentId;
        if (journalEntry.ParentReferenceNumber != oldParentId)
        {
          node.PastParents.Add(oldParentId);
          node.ParentId = journalEntry.ParentReferenceNumber;
          if (_journalNodes.TryGetValue(oldParentId, out var oldParentNode))
          {
            oldParentNode.Children.Remove(journalEntry.ReferenceNumber);
            oldParentNode.PastChildren.Add(journalEntry.ReferenceNumber);
          }
          else
          {
            if (_pastChildrenWaitingForParent.TryGetValue(oldParentId, out var pastChildren))
              pastChildren.Add(journalEntry.ReferenceNumber);
            else
              _pastChildrenWaitingForParent.Add(oldParentId, new List<FileId> { journalEntry.ReferenceNumber });
          }
        }
      }
      else
      {
        // A new node adopts nodes that already name it as parent, plus any past children queued
        // for it.
        var potentialChildren = LookupByParent[journalEntry.ReferenceNumber];
        var hasPotentialChildren = _pastChildrenWaitingForParent.TryGetValue(journalEntry.ReferenceNumber, out var pastChildrenForCurrent);
        if (hasPotentialChildren)
          _pastChildrenWaitingForParent.Remove(journalEntry.ReferenceNumber);
        
        _journalNodes.Add(journalEntry.ReferenceNumber, new JournalNode()
        {
          FileId = journalEntry.ReferenceNumber,
          ParentId = journalEntry.ParentReferenceNumber,
          PastParents = [],
          Children = potentialChildren.Select(c => c.FileId).ToHashSet(),
          PastChildren = hasPotentialChildren ? pastChildrenForCurrent!.ToHashSet() : [],
          Changes = [journalEntry.Reason],
          Path = ""
        });
        if (_journalNodes.TryGetValue(journalEntry.ParentReferenceNumber, out var parentNode))
        {
          parentNode.Children.Add(journalEntry.ReferenceNumber);
        }
      }
    }

    // Depth-first walk from the root; the visited check skips IDs reached twice, since one ID can
    // be both a child and a past child.
    var stack = new Stack<FileId>(new[]{root});
    while (stack.Count != 0)
    {
      FileId current = stack.Pop();
      if (prunedDictionary.ContainsKey(current))
        continue;
      
      prunedDictionary[current] = _journalNodes[current];
      foreach (var id in prunedDictionary[current].PastChildren)
      {
        stack.Push(id);
      }
      foreach (var id in prunedDictionary[current].Children)
      {
        stack.Push(id);
      }
    }

    // Stopped before paths are resolved, so the reported time covers only reading the journal and
    // building the graph.
    stopwatch.Stop();

    foreach (var node in prunedDictionary.Values)
    {
      try
      {
        // Opens the file by its ID on the volume to get its current path; any failure, such as the
        // file no longer existing, is reported as deleted.
        using var handle = new SafeWin32FileHandle(volumeHandle, (long) node.FileId, DesiredAccess.None,
                                                   share: FileShare.Read | FileShare.Write | FileShare.Delete,
                                                   useAsync: true, writeThrough: false);
        node.Path = _fileOperationWrapper.GetFilePathByHandle(handle);
      }
      catch (Exception _)
      {
        node.Path = "deleted";
      }
    }
    
    // Evaluated lazily inside string.Join; each child ID is in the pruned dictionary because the
    // walk pushed every child and past child.
    var results = prunedDictionary.Values.Select(n =>
    {
      var builder = new StringBuilder();
      builder.AppendLine(n.Path);
      builder.AppendLine("Children:");
      foreach (var child in n.Children)
      {
        builder.AppendLine("    " + prunedDictionary[child].Path);
      }
      builder.AppendLine("Past children:");
      foreach (var child in n.PastChildren)
      {
        builder.AppendLine("    " + prunedDictionary[child].Path);
      }
      builder.AppendLine("Operations:");
      foreach (var operation in n.Changes)
      {
        builder.AppendLine("    " + operation.ToString());
      }
      return builder.ToString();
    });


    var textResult = $"Processed {i} and found {prunedDictionary.Count}\n {string.Join("\n", results)}. Time: {stopwatch.Elapsed:c}";
    if (startingHasError)
      textResult = $"SOME ENTRIES IN THE JOURNAL ARE GONE\nRequested USN: {startingUsn}, Actual: {usnToTake}\n" + textResult;
    MessageBox.Show(textResult);
    _logger.LogDebug(textResult);
  }

  /// <summary>
  /// Mutable node; Path stays empty until the path pass fills it in.
  /// </summary>
  private record JournalNode
  {
    public required FileId FileId { get; set; }
    public required FileId ParentId { get; set; }

    public required HashSet<FileId> PastParents { get; set; }
    public required HashSet<FileId> Children { get; set; }
    public required HashSet<FileId> PastChildren { get; set; }

    public required List<ChangeReason> Changes { get; set; }
    public required string Path { get; set; }
    
    public override string ToString()
    {
      return $"Path: {Path}, ParentId: {ParentId}, Children: {Children.Count}, PastChildren: {PastChildren.Count}, Changes: {Changes.Count}";
    }
  }
}
