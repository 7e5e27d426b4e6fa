/*
 * Builds a JSON snapshot of the sync root, keyed by path, covering the root, every file and every
 * directory below it. Each entry combines the type and last write time from the file wrapper with
 * cloud placeholder data from ICloudFilterApi. That data is read only for items carrying a cloud
 * tag.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.FileSystem;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Data.Enums.CloudFilter;
using EvriLix.Shared.Data;

namespace EvriLix.FileSystem.Services;

public class FileSystemExporter : IFileSystemExporter
{
    private readonly IFileTraverser _fileTraverser;
    private readonly ICloudFilterApi _cloudFilterApi;
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly IFileOperationWrapper _fileOperationWrapper;

    public FileSystemExporter(IFileTraverser fileTraverser, ICloudFilterApi cloudFilterApi, ISyncRootPathProvider pathProvider, IFileOperationWrapper fileOperationWrapper)
    {
        _fileTraverser = fileTraverser;
        _cloudFilterApi = cloudFilterApi;
        _pathProvider = pathProvider;
        _fileOperationWrapper = fileOperationWrapper;
    }

    public string ExportSyncRoot()
    {
        // Passing true and false includes directories and does not skip the starting directory, so
        // the root path itself is also a key.
        var items = _fileTraverser.TraverseItems(_pathProvider.GetRootPath(), true, false)
            .Select(path =>
            {
                var attributes = _fileOperationWrapper.GetAttributes(path);
                var isTracked = _cloudFilterApi.HasCloudTag(path);
                // Stored later as Unix seconds, so times 10:00:00.1 and 10:00:00.9 export the same
                // value.
                var lastModified = _fileOperationWrapper.GetLastWriteTime(path);

                // Untracked items keep a null info, so they export zero ids, empty GUIDs,
                // Undefined sync state and Unspecified pin state.
                BasicPlaceholderInfo<FileIdentity>? basicInfo = null;
                if (isTracked)
                {
                    basicInfo = _cloudFilterApi.GetBasicPlaceholderInfo(path);
                }

                var exportedFileItem = new ExportedFileSystemItem()
                {
                    FileId = (long)(basicInfo?.FileId ?? default(FileId)),
                    FileIdentity = new ExportedFileIdentity()
                    {
                        Id = basicInfo?.FileIdentity.Id ?? Guid.Empty,
                        LockerId = basicInfo?.FileIdentity.LockerId ?? Guid.Empty,
                        ModTime = basicInfo?.FileIdentity.ModTime ?? 0L
                    },
                    InSyncState = basicInfo?.InSyncState ?? FileInSyncState.Undefined,
                    IsTracked = isTracked,
                    ModTime = lastModified.ToUnixTimeSeconds(),
                    PinState = basicInfo?.PinState ?? FilePinState.Unspecified,
                    SyncRootFileId = (long)(basicInfo?.SyncRootFileId ?? default(FileId)),
                    Type = attributes.HasFlag(FileAttributesEx.Directory) ? ExportedItemType.Directory : ExportedItemType.File,
                };

                return (path.Path, exportedFileItem);
            })
            .ToDictionary();

        var options = new JsonSerializerOptions();
        // Enums are written as camel-case strings instead of numbers, so a value named Directory
        // becomes "directory".
        options.Converters.Add(new JsonStringEnumConverter(JsonNamingPolicy.CamelCase));

        var result = JsonSerializer.Serialize(items, options);

        return result;
    }
}
