/*
 * Operation codes stored in one byte and numbered explicitly from 1, so 0 names none of them.
 */
namespace EvriLix.Shared.Data;

public enum RalveRiaOp : byte
{
  AddNode = 1,
  UpdateNode = 2,
  MarkNode = 3,
  DownloadContent = 4,
  DeleteNode = 5,
  RestoreNode = 6,
  ResetLocalMarks = 7,
  UnmarkNode = 8,
  RecoverHardDeletedNodes = 9,
  RecoverPreviousVersions = 10,
  NodesDeleted = 11,
  NodesUpdated = 12,

  /// <summary>
  /// This alias has value 9 and compares equal to RecoverHardDeletedNodes.
  /// </summary>
  RecoverHardDeleted = RecoverHardDeletedNodes
}
