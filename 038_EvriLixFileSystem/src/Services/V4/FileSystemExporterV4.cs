/*
 * Builds a JSON snapshot of every item under the sync root, keyed by path. For each traversed
 * entry it reads the file attributes, the last write time and the placeholder info, which comes
 * through a handle opened on the entry. It maps these into an ExportedFileSystemItemV4. Entries
 * with no placeholder info are exported as untracked, with default IDs and states.
 */
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.FileSystem;
using EvriLix.Shared.Contracts.Wrappers.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using EvriLix.Shared.Data.Enums.CloudFilter;
using EvriLix.Shared.Data;

namespace EvriLix.FileSystem.Services.V4;

public class FileSystemExporterV4: IFileSystemExporter
{
    private readonly IFileTraverser _fileTraverser;
    private readonly ICloudFilterApiV4 _cloudFilterApi;
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly IFileOperationWrapper _fileOperationWrapper;

    public FileSystemExporterV4(IFileTraverser fileTraverser,
        ICloudFilterApiV4 cloudFilterApi,
        ISyncRootPathProvider pathProvider,
        IFileOperationWrapper fileOperationWrapper)
    {
        _fileTraverser = fileTraverser;
        _cloudFilterApi = cloudFilterApi;
        _pathProvider = pathProvider;
        _fileOperationWrapper = fileOperationWrapper;
    }

    public string ExportSyncRoot()
    {
        // Select is lazy, so ToDictionary drives the whole traversal and opens one handle per
        // entry, one after another.
        var output = _fileTraverser.TraverseItems(_pathProvider.GetRootPath(), isRoot: true)
            .Select(entry =>
            {
                var fileAttributes = _fileOperationWrapper.GetAttributes(entry);
                var lastWriteTime = _fileOperationWrapper.GetLastWriteTime(entry);

                // The handle is disposed when the lambda returns, so only one entry's handle is
                // held open at a time.
                using var operationHandle = _fileOperationWrapper.OpenHandle(entry);
                var placeholderInfo = _cloudFilterApi.GetBasicPlaceholderInfo(operationHandle);

                // A null placeholderInfo gives FileId 0, a null FileIdentity, NotInSync, Unpinned
                // and IsTracked false. ModTime is in Unix seconds, so a write 100 seconds after
                // the epoch is exported as 100.
                ExportedFileSystemItemV4 exportedEntry = new ExportedFileSystemItemV4
                    {
                        FileId = (long)(placeholderInfo?.FileId ?? default(FileId)),
                        FileIdentity = placeholderInfo == null ? null : new ExportedFileIdentityV4
                        {
                            NodeId = placeholderInfo.FileIdentity.NodeId,
                            JournalId = placeholderInfo.FileIdentity.JournalId,
                            Sequence = placeholderInfo.FileIdentity.Sequence,
                            MountedRootJournalId = placeholderInfo.FileIdentity.MountedRootJournalId,
                            MountedRootSequence = placeholderInfo.FileIdentity.MountedRootSequence
                        },
                        InSyncState = placeholderInfo?.InSyncState ?? FileInSyncState.NotInSync,
                        IsTracked = placeholderInfo != null,
                        ModTime = lastWriteTime.ToUnixTimeSeconds(),
                        PinState = placeholderInfo?.PinState ?? FilePinState.Unpinned,
                        SyncRootFileId = (long)(placeholderInfo?.SyncRootFileId ?? default(FileId)),
                        Type = fileAttributes.HasFlag(FileAttributesEx.Directory)
                            ? ExportedItemType.Directory
                            : ExportedItemType.File,
                    };

              return (entry.Path, exportedEntry);
            })
            .ToDictionary(x => x.Path, x => x.exportedEntry);

        var serializerOptions = new JsonSerializerOptions();
        // Enums are written as camelCase names. Because integer values are allowed, a value that
        // matches no named member is written as a number.
        serializerOptions.Converters.Add(new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, true));
        serializerOptions.WriteIndented = true;
        return JsonSerializer.Serialize(output, serializerOptions);
    }
}
