/*
 * Wraps an ICloudFilterApi and logs each path-based changing call at Debug level, with the path
 * and the arguments that matter, before forwarding it unchanged. Queries, HasCloudTag and every
 * handle-based overload forward without a log line. Nothing is caught, so results and exceptions
 * of the wrapped API reach the caller as they are. Unlike the generic logger, it writes nothing to
 * an activity log.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Logging;
using Microsoft.Win32.SafeHandles;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Data.Enums.CloudFilter;
using EvriLix.Shared.Data.Models;
using EvriLix.Shared.Data;

namespace EvriLix.CloudFilter.Services
{
    /// <summary>
    /// Used as a decorator to log api calls
    /// </summary>
    public class CloudFilterApiLogger : ICloudFilterApi
    {
        /// <summary>
        /// The wrapped API; every member ends by calling the same member on it with the same
        /// arguments.
        /// </summary>
        private readonly ICloudFilterApi _cloudFilterApi;
        private readonly ILogger<CloudFilterApiLogger> _logger;

        public CloudFilterApiLogger(ICloudFilterApi cloudFilterApi, ILogger<CloudFilterApiLogger> logger)
        {
            _cloudFilterApi = cloudFilterApi;
            _logger = logger;
        }

        public void HydratePlaceholder(string placeholderPath)
        {
            _logger.LogDebug("{Name}: {PlaceholderPath}", nameof(HydratePlaceholder), placeholderPath);

            _cloudFilterApi.HydratePlaceholder(placeholderPath);
        }

        public void DehydratePlaceholder(string placeholderPath)
        {
            _logger.LogDebug("{Name}: {PlaceholderPath}", nameof(DehydratePlaceholder), placeholderPath);

            _cloudFilterApi.DehydratePlaceholder(placeholderPath);
        }

        public void UpdatePlaceholder(string placeholderPath, PlaceholderUpdateData placeholderUpdateData)
        {
            // Doubled braces are literal in message templates, so the identity prints as {Id: …,
            // LockerId: …, ModTime: …}. Arguments match the placeholders by position, so
            // reordering one means reordering the other. A null FileMetadata logs the size as null
            // rather than throwing.
            _logger.LogDebug(
                "{Name}: {PlaceholderPath} fileIdentity: {{Id: {id}, LockerId: {lockerId}, ModTime: {ModTime}}}, size: {Size}, markInSync: {MarkInSync}, performDehydration: {PerformDehydration}",
                nameof(UpdatePlaceholder), placeholderPath, placeholderUpdateData.FileIdentity.Id, placeholderUpdateData.FileIdentity.LockerId, placeholderUpdateData.FileIdentity.ModTime,
                placeholderUpdateData.FileMetadata?.FileSize, placeholderUpdateData.MarkInSync, placeholderUpdateData.PerformDehydration);

            _cloudFilterApi.UpdatePlaceholder(placeholderPath, placeholderUpdateData);
        }

        public void SetPinState(string placeholderPath, FilePinState pinState, FilePinFlags pinFlags)
        {
            _logger.LogDebug("{Name}: {PlaceholderPath}, pinState: {PinState}, pinFlags: {PinFlags}",
                nameof(SetPinState), placeholderPath, pinState, pinFlags);

            _cloudFilterApi.SetPinState(placeholderPath, pinState, pinFlags);
        }

        public BasicPlaceholderInfo GetBasicPlaceholderInfo(string placeholderPath) =>
            _cloudFilterApi.GetBasicPlaceholderInfo(placeholderPath);

        public BasicPlaceholderInfo GetBasicPlaceholderInfo(SafeFileHandle fileHandle) =>
            _cloudFilterApi.GetBasicPlaceholderInfo(fileHandle);

        public StandardPlaceholderInfo GetStandardPlaceholderInfo(SafeFileHandle fileHandle) =>
            _cloudFilterApi.GetStandardPlaceholderInfo(fileHandle);

        public void SetInSyncState(string placeholderPath, bool isInSync)
        {
            _logger.LogDebug("{Name}: {PlaceholderPath}, isInSync: {IsInSync}", nameof(SetInSyncState), placeholderPath, isInSync);

            _cloudFilterApi.SetInSyncState(placeholderPath, isInSync);
        }

        public FailedPlaceholderCreate[] CreatePlaceholders(FileTreeNode[] files, string dirWithinRoot)
        {
            // The node list is joined from every node's ToString on each call, before LogDebug
            // checks the level, so the cost grows with the array even when Debug is off.
            _logger.LogDebug("{Name}: dir: {Dir} nodes: {Nodes}", nameof(CreatePlaceholders), dirWithinRoot,
                string.Join(", ", files.Select(x => x.ToString())));

            return _cloudFilterApi.CreatePlaceholders(files, dirWithinRoot);
        }

        public void ConvertToPlaceholder(string filePath, FileIdentity fileIdentity, bool markInSync)
        {
            // Same literal-brace layout as UpdatePlaceholder, without size or dehydration fields.
            _logger.LogDebug("{Name}: {FilePath} fileIdentity: {{Id: {id}, LockerId: {lockerId}, ModTime: {ModTime}}}, markInSync: {MarkInSync}", nameof(ConvertToPlaceholder), filePath,
                fileIdentity.Id, fileIdentity.LockerId, fileIdentity.ModTime, markInSync);

            _cloudFilterApi.ConvertToPlaceholder(filePath, fileIdentity, markInSync);
        }

        public void RevertPlaceholder(string filePath)
        {
            // The backticks around the path make leading or trailing spaces visible in the log.
            _logger.LogDebug("{Name}: path: `{Path}`", nameof(RevertPlaceholder), filePath);

            _cloudFilterApi.RevertPlaceholder(filePath);
        }

        /// <summary>
        /// From here on the members forward without logging, so calls made through handles leave no
        /// trace in this logger's output.
        /// </summary>
        public bool HasCloudTag(string filePath) => _cloudFilterApi.HasCloudTag(filePath);

        public void ConvertToPlaceholder(SafeFileHandle fileHandle, FileIdentity fileIdentity, bool markInSync) =>
            _cloudFilterApi.ConvertToPlaceholder(fileHandle, fileIdentity, markInSync);

        public void UpdatePlaceholder(SafeFileHandle fileHandle, PlaceholderUpdateData placeholderUpdateData) =>
            _cloudFilterApi.UpdatePlaceholder(fileHandle, placeholderUpdateData);

        public void SetPinState(SafeFileHandle fileHandle, FilePinState pinState, FilePinFlags pinFlags) =>
            _cloudFilterApi.SetPinState(fileHandle, pinState, pinFlags);

        public void DehydratePlaceholder(SafeFileHandle fileHandle) =>
            _cloudFilterApi.DehydratePlaceholder(fileHandle);
    }
}
