/*
 * Imports file structure items into a destination folder as a copy or move action. It decrypts a
 * selection, taking an original flag and an analytics dimension and reporting success as a bool.
 * It also computes a selection size as a long and handles exceptions raised during a copy or move.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvriLix.Core.Analytics;
using EvriLix.Data.Client.Enums;
using EvriLix.Data.Enums;
using EvriLix.FileSystem.Shared.Structure;

namespace EvriLix.Services;

public interface IFileImporterService
{
  Task<FileActionStatus> ImportFiles(Folder destination, IEnumerable<FileStructureItem> sources, FileCopyMoveAction operation, FileActionType actionType);

  Task<bool> Decrypt(List<FileStructureItem> selectedItems, bool original, AnalyticsCustomDim customDimension);

  long GetSelectionSize(FileStructureItem[] items);

  void HandleFileOperationException(Exception ex, FileCopyMoveAction action);
}
