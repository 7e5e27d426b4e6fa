/*
 * Contract that converts between bridge-side RalveRia types and the app's cloud models: errors,
 * single file records and whole sync results. Most conversions return the target value directly.
 * Only the two conversions to the legacy NLCloudSyncResult format return a Result, so they alone
 * can report a failure. ConvertRoleToAclEnum maps a ShareRole to the fully qualified AclEnum.
 */
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Functional;
using EvriLix.Data.Contracts;
using EvriLix.Data.Models.Cloud;
using ralveria_bridge;

namespace EvriLix.Cloud.RalveRia.Data.Converters.Interfaces
{
    public interface IRalveRiaDataConverter
    {
        RalveRiaError GetRalveRiaErrorFromLegacySyncResult(NLCloudSyncResult cloudSyncResult);
        RalveRiaError ConvertNewCloudFileErrorToRalveRiaSyncError(CloudFileError newCloudFileError);
        NewCloudFileError ConvertRalveRiaSyncErrorToNewCloudFileError(RalveRiaError syncError);

        RalveRiaFileInfo ConvertICloudFileToRalveRiaFileInfo(ICloudFile cloudFile);
        ICloudOffloaded ConvertRalveRiaFileInfoToCloudOffloaded(RalveRiaFileInfo fileInfo);
        ICloudFile ConvertRalveRiaFileInfoToCloudFile(RalveRiaFileInfo fileInfo);
        SimplifiedNLCloudFile ConvertRalveRiaFileInfoToSimplifiedNLCloudFile(RalveRiaFileInfo fileInfo);


        RalveRiaCloudContentsResult ConvertLegacySyncResultToCloudContentsResult(NLCloudSyncResult cloudSyncResult);
        ICloudOffloaded ConvertCloudFileToCloudOffloaded(ICloudFile cloudFile);


        /// <summary>
        /// This overload starts from a contents result and takes an alternativeName. The overload
        /// below starts from a RalveRiaSyncResult and needs no name.
        /// </summary>
        Result<NLCloudSyncResult> ConvertSyncResultToLegacyFormat(RalveRiaCloudContentsResult syncResult,
            string alternativeName);
        EvriLix.Data.Enums.AclEnum ConvertRoleToAclEnum(ShareRole role);
        Result<NLCloudSyncResult> ConvertSyncResultToLegacyFormat(RalveRiaSyncResult syncResult);
    }
}
