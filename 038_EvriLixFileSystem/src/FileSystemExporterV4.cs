/*
 * Exports a snapshot of the sync root as JSON. Each item the traverser yields from the root is
 * checked for its attributes, last write time and cloud placeholder state, which become one
 * ExportedFileSystemItemV4. The items are collected into a dictionary keyed by path and serialized
 * with indented output and enums as strings.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.FileSystem;

public class FileSystemExporterV4(
    IFileTraverser fileTraverser,
    ICloudFilterApiV4 cloudFilterApi,
    ISyncRootPathProvider pathProvider,
    IFileOperationWrapper fileOperationWrapper
) : IFileSystemExporter
{
    public string ExportSyncRoot()
    {
        // ToDictionary throws if two entries report the same Path.
        var exportedFiles = fileTraverser
            .TraverseItems(pathProvider.GetRootPath().ToString(), true)
            .Select(entry =>
            {
                // The entry is cast to a string for the attribute and time queries, but is passed
                // to OpenHandle as it is.
                var attributes = fileOperationWrapper.GetAttributes((string)entry);
                var modTime = fileOperationWrapper.GetLastWriteTime((string)entry);

                // The handle is opened with no access rights and full sharing, because it only
                // queries placeholder info. It is released at the end of each lambda call, so only
                // one item's handle is open at a time.
                using var handle = fileOperationWrapper.OpenHandle(
                    entry,
                    DesiredAccess.None,
                    FileShare.Read | FileShare.Write | FileShare.Delete
                );

                // A null result marks an item that is not a placeholder. The fields below then
                // fall back: IsTracked false, no identity, default ids and sync state, and pin
                // state Unpinned.
                var info = cloudFilterApi.TryGetBasicPlaceholderInfo(handle);

                return new
                {
                    Path = entry.Path,
                    FileItem = new ExportedFileSystemItemV4
                    {
                        FileId = (long)(info?.FileId ?? default(FileId)),
                        FileIdentity = info is null
                            ? null
                            : new ExportedFileIdentityV4
                            {
                                NodeId = info.FileIdentity.NodeId,
                                JournalId = info.FileIdentity.JournalId,
                                Sequence = info.FileIdentity.Sequence,
                                MountedRootJournalId = info.FileIdentity.MountedRootJournalId,
                                MountedRootSequence = info.FileIdentity.MountedRootSequence,
                            },
                        InSyncState = info?.InSyncState ?? default,
                        IsTracked = info is not null,
                        ModTime = modTime.ToUnixTimeSeconds(),
                        PinState = info?.PinState ?? FilePinState.Unpinned,
                        SyncRootFileId = (long)(info?.SyncRootFileId ?? default(FileId)),
                        Type = (attributes & FileAttributesEx.Directory) == 0
                            ? ExportedItemType.File
                            : ExportedItemType.Dir,
                    },
                };
            })
            .ToDictionary(x => x.Path, x => x.FileItem);

        var jsonSerializerOptions = new JsonSerializerOptions();
        // Enums are written as camelCase names. allowIntegerValues also accepts values without a
        // name as plain numbers.
        jsonSerializerOptions.Converters.Add(
            new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, allowIntegerValues: true)
        );
        jsonSerializerOptions.WriteIndented = true;

        return JsonSerializer.Serialize(exportedFiles, jsonSerializerOptions);
    }
}
