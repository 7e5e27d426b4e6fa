/*
 * Concrete ICloudSyncResult built by Json.NET from a sync reply. The JsonConstructor receives the
 * file and offload lists as concrete types and stores them as interface lists; properties outside
 * its parameters, such as AlternativeName, TreeVersion, Type and Sharees, are filled afterwards
 * through their setters.
 */
namespace EvriLix.Core.Communication.Models
{
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json;
    using EvriLix.Core.Communication.Enums;
    using EvriLix.Data.Contracts;
    using EvriLix.Data.Enums;
    using EvriLix.Data.Models.Cloud;

    public class NLCloudSyncResult : ICloudSyncResult
    {
        /// <summary>
        /// Files starts empty here, but Offloads and Sharees stay null.
        /// </summary>
        public NLCloudSyncResult()
        {
            Files = new List<ICloudFile>();
        }

        /// <summary>
        /// Parameters use NLCloudFile and NLCloudOffloadedItem instead of the interfaces because
        /// Json.NET cannot create an interface instance on its own.
        /// </summary>
        [JsonConstructor]
        public NLCloudSyncResult(
            ErrorCategoryEnum? errorCategory,
            SyncErrorCode? errorCode,
            CloudFileErrorDetails details,
            string error,
            bool success,
            List<NLCloudFile> files,
            List<NLCloudOffloadedItem> offloads)
        {
            ErrorCategory = errorCategory;
            ErrorCode = errorCode;
            Details = details;
            Error = error;
            Success = success;
            // ToList builds a new list typed as the interface; a missing files array yields an
            // empty list, never null.
            Files = files?.ToList<ICloudFile>() ?? new List<ICloudFile>();
            // Same normalization for offloads: null input gives an empty list.
            Offloads = offloads?.ToList<ICloudOffloaded>() ?? new List<ICloudOffloaded>();
        }

        /// <summary>
        /// Category of the error
        /// </summary>
        [JsonProperty("category")]
        public ErrorCategoryEnum? ErrorCategory { get; set; }

        /// <summary>
        /// The code of the error, if any
        /// </summary>
        [JsonProperty("code")]
        public SyncErrorCode? ErrorCode { get; set; }

        /// <summary>
        /// Error details
        /// </summary>
        [JsonProperty("details")]
        public CloudFileErrorDetails Details { get; set; }

        /// <inheritdoc />
        [JsonProperty("success")]
        public bool Success { get; set; }

        /// <inheritdoc />
        [JsonProperty("errorMessage")]
        public string Error { get; set; }

        /// <inheritdoc />
        [JsonProperty("alternativeName")]
        public string AlternativeName { get; set; }

        /// <inheritdoc />
        [JsonProperty("files")]
        public List<ICloudFile> Files { get; set; }

        [JsonProperty("offloads")]
        public List<ICloudOffloaded> Offloads { get; set; }

        /// <inheritdoc />
        [JsonProperty("treeEtag")]
        public string TreeVersion { get; set; }

        /// <summary>
        /// The key is exactly "Type", capitalized unlike the other keys here.
        /// </summary>
        [JsonProperty("Type")]
        public string Type { get; set; }

        [JsonProperty("shareeList")]
        public List<NLCloudSharee> Sharees { get; set; }
    }
}
