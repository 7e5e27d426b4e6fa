/*
 * Builds a JSON snapshot of every item under the sync root, keyed by path. The traverser walks the
 * root, including directories. For each item the file wrapper supplies attributes and last write
 * time, and the cloud filter API says whether the item carries a cloud tag. Only tagged items are
 * asked for placeholder info. The records are collected into a dictionary, which is serialized
 * with enums written as camelCase strings.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.FileSystem;

public class FileSystemExporter : IFileSystemExporter
{
    private readonly IFileTraverser _fileTraverser;
    private readonly ICloudFilterApi _cloudFilterApi;
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly IFileOperationWrapper _fileOperationWrapper;

    public FileSystemExporter(
        IFileTraverser fileTraverser,
        ICloudFilterApi cloudFilterApi,
        ISyncRootPathProvider pathProvider,
        IFileOperationWrapper fileOperationWrapper)
    {
        _fileTraverser = fileTraverser;
        _cloudFilterApi = cloudFilterApi;
        _pathProvider = pathProvider;
        _fileOperationWrapper = fileOperationWrapper;
    }

    /// <summary>
    /// Reads everything eagerly and catches nothing, so an exception from any per-item call leaves
    /// the method without a result, and ToDictionary throws if a path repeats.
    /// </summary>
    public string ExportSyncRoot()
    {
        var evriLixRootDirectory = _pathProvider.GetRootPath().ToString();

        var exportedItems = _fileTraverser.TraverseItems(evriLixRootDirectory, includeDirectories: true)
            .Select(
                path =>
                {
                    var attributesEx = _fileOperationWrapper.GetAttributes(path);
                    var isTracked = _cloudFilterApi.HasCloudTag(path);
                    var modTime = _fileOperationWrapper.GetLastWriteTime(path);
                    // Untracked items keep this null, so every identity field below falls back to
                    // a default: empty GUIDs, zero mod time, Unknown sync state and Unspecified
                    // pin state.
                    BasicPlaceholderInfo<FileIdentity>? identity = null;
                    if (isTracked)
                    {
                        identity = _cloudFilterApi.GetBasicPlaceholderInfo(path);
                    }

                    var exportedItem = new ExportedFileSystemItem
                    {
                        FileId = (long?)(identity?.FileId ?? default),
                        FileIdentity = new ExportedFileIdentity
                        {
                            Id = identity?.FileIdentity.Id ?? Guid.Empty,
                            LockerId = identity?.FileIdentity.LockerId ?? Guid.Empty,
                            ModTime = identity?.FileIdentity.ModTime ?? 0
                        },
                        InSyncState = identity?.InSyncState ?? FileInSyncState.Unknown,
                        IsTracked = isTracked,
                        ModTime = modTime.ToUnixTimeSeconds(),
                        PinState = identity?.PinState ?? FilePinState.Unspecified,
                        SyncRootFileId = (long?)(identity?.SyncRootFileId ?? default),
                        Type = (attributesEx & FileAttributesEx.Directory) != 0
                            ? ExportedItemType.Directory
                            : ExportedItemType.File
                    };
                    return (path.Path, exportedItem);
                })
            .ToDictionary();

        var options = new JsonSerializerOptions();
        // The true argument also allows integer enum values when reading JSON back; on output,
        // FileInSyncState.Unknown is written as "unknown".
        options.Converters.Add(new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, true));
        return JsonSerializer.Serialize(exportedItems, options);
    }
}
