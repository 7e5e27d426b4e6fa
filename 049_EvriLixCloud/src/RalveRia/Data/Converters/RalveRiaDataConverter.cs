/*
 * Maps between the ralveria_bridge sync types and the application's cloud file and sync result
 * models, in both directions. File infos become NLCloudFile or SimplifiedNLCloudFile objects, and
 * sync results become an NLCloudSyncResult wrapped in a Result. The reverse methods rebuild
 * RalveRiaCloudContentsResult and RalveRiaFileInfo from the legacy shapes. Errors travel with each
 * file through the two error converters. The injected helper is used only to turn a numeric code
 * into the legacy message text.
 */
using System;
using System.Linq;
using EvriLix.Cloud.RalveRia.Data.Converters.Interfaces;
using EvriLix.Cloud.RalveRia.Interfaces;
using EvriLix.Cloud.RalveRia.Utils;
using EvriLix.Cloud.RalveRia.Utils.Interfaces;
using EvriLix.Core.Communication.Enums;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Data.Contracts;
using EvriLix.Data.Enums;
using EvriLix.Data.Models.Cloud;
using ralveria_bridge;

namespace EvriLix.Cloud.RalveRia.Data.Converters
{
    public class RalveRiaDataConverter : IRalveRiaDataConverter
    {
        private readonly INLCoreErrorHelper _ralveRiaErrorHelper;
        
        public RalveRiaDataConverter(INLCoreErrorHelper ralveRiaErrorHelper)
        {
            _ralveRiaErrorHelper = ralveRiaErrorHelper;
        }

        public AclEnum ConvertRoleToAclEnum(ShareRole role)
        {
            // Any role other than Reader, ReSharer or Creator maps to AclEnum.Default.
            return role == ShareRole.Reader
                ? AclEnum.Reader
                : role == ShareRole.ReSharer
                    ? AclEnum.ReSharer
                    : role == ShareRole.Creator
                        ? AclEnum.Creator
                        : AclEnum.Default;
        }

        public Result<NLCloudSyncResult> ConvertSyncResultToLegacyFormat(RalveRiaSyncResult syncResult)
        {
            // Forwards to the overload below, taking the alternative name from the result itself.
            return ConvertSyncResultToLegacyFormat(syncResult, syncResult.AlternativeName);
        }

        public Result<NLCloudSyncResult> ConvertSyncResultToLegacyFormat(RalveRiaCloudContentsResult syncResult, string alternativeName)
        {
            var files = syncResult.Files.Select(ConvertRalveRiaFileInfoToCloudFile).ToList();
            // Offloads are derived from the already converted files whose Status is Offloaded, so
            // each offloaded file appears in both lists.
            var offloads = files.Where(f => f.Status == FileStatus.Offloaded).Select(ConvertCloudFileToCloudOffloaded).ToList();

            var syncRes = new NLCloudSyncResult
            {
                AlternativeName = alternativeName,
                Success = syncResult.Success,
                Offloads = offloads,
                Files = files
            };
            // The result-level error takes precedence; otherwise the first file carrying an error
            // supplies it, so files [ok, errA, errB] yield errA.
            var syncError = syncResult.Error ?? syncResult.Files.FirstOrDefault(f => f.Error != null)?.Error;
            if (syncError is null)
            {
                // Success is copied from the core as reported, so a result with Success false but
                // no error anywhere still returns Ok.
                return Result.Ok(syncRes);
            }

            syncRes.Error = _ralveRiaErrorHelper.GenerateErrorMessage(syncError.Code);
            // The raw code is cast directly to SyncErrorCode, so a code with no matching member
            // keeps its numeric value.
            syncRes.ErrorCode = (SyncErrorCode)syncError.Code;
            // An unknown code leaves ErrorCategory unset, which GetRalveRiaErrorFromLegacySyncResult
            // later reads as no error.
            if (ErrorCodeHelper.TryGetErrorCategory(syncError.Code, out var errorCategory))
            {
                syncRes.ErrorCategory = ErrorCodeHelper.ConvertToNlSyncErrorCategory(errorCategory);
            }

            // The failed Result still carries the filled syncRes, so callers can read its files,
            // offloads and error details.
            return Result.Fail<NLCloudSyncResult>(syncRes.Error, syncRes);
        }

        public RalveRiaCloudContentsResult ConvertLegacySyncResultToCloudContentsResult(NLCloudSyncResult cloudSyncResult)
        {
            // The error is rebuilt from ErrorCategory and the message only, so ErrorCode is not
            // carried back into the RalveRiaError.
            return new RalveRiaCloudContentsResult
            {
                Success = cloudSyncResult.Success,
                Error = GetRalveRiaErrorFromLegacySyncResult(cloudSyncResult),
                Files = cloudSyncResult.Files.SelectToArray(ConvertICloudFileToRalveRiaFileInfo),
            };
        }

        /// <summary>
        /// Same mapping as ConvertRalveRiaFileInfoToCloudFile but into the simplified type; Name
        /// and Path are both set from Path.
        /// </summary>
        public SimplifiedNLCloudFile ConvertRalveRiaFileInfoToSimplifiedNLCloudFile(RalveRiaFileInfo fileInfo)
        {
            return new SimplifiedNLCloudFile
            {
                Id = fileInfo.Id.ToStringOrNullIfEmpty(),
                Name = fileInfo.Path,
                Path = fileInfo.Path,
                Direction = fileInfo.Direction,
                Type = fileInfo.Type,
                Status = fileInfo.FileStatus,
                StatusCode = fileInfo.SyncStatus,
                Error = ConvertRalveRiaSyncErrorToNewCloudFileError(fileInfo.Error)
            };
        }
        
        public ICloudFile ConvertRalveRiaFileInfoToCloudFile(RalveRiaFileInfo fileInfo)
        {
            return new NLCloudFile
            {
                Id = fileInfo.Id.ToStringOrNullIfEmpty(),
                Name = fileInfo.Path,
                Path = fileInfo.Path,
                Direction = fileInfo.Direction,
                Type = fileInfo.Type,
                Status = fileInfo.FileStatus,
                StatusCode = fileInfo.SyncStatus,
                Error = ConvertRalveRiaSyncErrorToNewCloudFileError(fileInfo.Error)
            };
        }

        public ICloudOffloaded ConvertCloudFileToCloudOffloaded(ICloudFile cloudFile)
        {
            // Success is always true; the file's error is copied along and does not affect it.
            return new NLCloudOffloadedItem
            {
                Id = cloudFile.Id,
                Error = cloudFile.Error,
                Success = true
            };
        }

        public ICloudOffloaded ConvertRalveRiaFileInfoToCloudOffloaded(RalveRiaFileInfo fileInfo)
        {
            return new NLCloudOffloadedItem
            {
                Id = fileInfo.Id.ToStringOrNullIfEmpty(),
                Error = ConvertRalveRiaSyncErrorToNewCloudFileError(fileInfo.Error),
                Success = true
            };
        }

        public RalveRiaFileInfo ConvertICloudFileToRalveRiaFileInfo(ICloudFile cloudFile)
        {
            // An Id that is null or not a valid Guid becomes Guid.Empty instead of throwing.
            if (!Guid.TryParse(cloudFile.Id, out var fileId))
            {
                fileId = Guid.Empty;
            }

            return new RalveRiaFileInfo
            {
                Id = fileId,
                Path = cloudFile.Path,
                Direction = cloudFile.Direction,
                Type = cloudFile.Type,
                FileStatus = cloudFile.Status,
                SyncStatus = cloudFile.StatusCode,
                Error = ConvertNewCloudFileErrorToRalveRiaSyncError(cloudFile.Error)
            };
        }

        /// <summary>
        /// Null in gives null out, so files without an error keep a null Error; Details becomes
        /// Message.
        /// </summary>
        public NewCloudFileError ConvertRalveRiaSyncErrorToNewCloudFileError(RalveRiaError syncError)
        {
            if (syncError is null)
            {
                return null;
            }

            return new NewCloudFileError
            {
                Category = ErrorCodeHelper.ConvertToNlSyncErrorCategory(syncError.Category),
                Code = syncError.Code,
                Message = syncError.Details
            };
        }

        public RalveRiaError ConvertNewCloudFileErrorToRalveRiaSyncError(CloudFileError newCloudFileError)
        {
            if (newCloudFileError is null)
            {
                return null;
            }

            return new RalveRiaError
            {
                Category = ErrorCodeHelper.ConvertToRalveRiaErrorCategory(newCloudFileError.Category),
                Code = newCloudFileError.Code,
                Details = newCloudFileError.Message
            };
        }

        /// <summary>
        /// Returns null on success or when no category was set, even if Error text exists; Success
        /// false with ErrorCategory null gives no error.
        /// </summary>
        public RalveRiaError GetRalveRiaErrorFromLegacySyncResult(NLCloudSyncResult cloudSyncResult)
        {
            if (cloudSyncResult.Success || !cloudSyncResult.ErrorCategory.HasValue)
            {
                return null;
            }

            return new RalveRiaError()
            {
                Details = cloudSyncResult.Error,
                Category = ErrorCodeHelper.ConvertToRalveRiaErrorCategory(cloudSyncResult.ErrorCategory.Value)
            };
        }
    }
}
