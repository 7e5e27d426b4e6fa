/*
 * Builds user-facing sync error texts and filters cloud files down to those that carry an error.
 * The too-large message is formatted from the current size limit and cached in a static field, and
 * setting MaximumCloudFileSize reformats it. Every other code is turned into its description, with
 * a generic text as the fallback.
 */
using System.Collections.Generic;
using System.Linq;
using EvriLix.Core.Extensions;
using EvriLix.Data.Contracts;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.Cloud.Utils
{
    public static class FileErrorUtils
    {
        private static readonly string DefaultSomethingWentWrongError = Strings.DefaultSyncError;

        /// <summary>
        /// 3221225472 is 3 × 1024³ bytes. This field must stay declared above the cached message
        /// field, because that field's initializer reads it in textual order.
        /// </summary>
        private static ulong _maximumCloudFileSize = 3221225472L; // 3GB
        public static ulong MaximumCloudFileSize
        {
            get
            {
                return _maximumCloudFileSize;
            }
            set
            {
                _maximumCloudFileSize = value;
                // The cached message is reformatted on every set, so a later
                // GenerateErrorMessage(tooLarge) reports the new limit as FormatBytes renders it.
                _maximumFileSizeErrorReplacement = string.Format(Strings.FileTooLargeOverXError, _maximumCloudFileSize.FormatBytes());
            }
        }
        private static string _maximumFileSizeErrorReplacement = string.Format(Strings.FileTooLargeOverXError, _maximumCloudFileSize.FormatBytes());

        public static SimplifiedNLCloudFile[] SimplifyNLCloudFiles(List<ICloudFile> cloudFiles)
        {
            List<SimplifiedNLCloudFile> simplifiedNLCloudFiles = new List<SimplifiedNLCloudFile>();
            foreach (ICloudFile cloudFile in cloudFiles)
            {
                // Files whose Error is null are skipped, so an empty list, or one with no errors,
                // gives an empty array.
                if (cloudFile.Error != null)
                {
                    simplifiedNLCloudFiles.Add(new SimplifiedNLCloudFile(cloudFile));
                }
            }
            return simplifiedNLCloudFiles.ToArray();
        }
        public static string GenerateErrorMessage(SyncErrorCode? code)
        {
            // A null code gives an empty string rather than the default message.
            if (code == null)
            {
                return string.Empty;
            }
            switch (code)
            {
                case SyncErrorCode.tooLarge: return _maximumFileSizeErrorReplacement;
                // If ToDescription yields null for this code, the generic default sync error text
                // is returned instead.
                default: return code.ToDescription() ?? DefaultSomethingWentWrongError;
            }
        }
    }
}
