/*
 * Turns native ErrorInfo values and error codes into the app's error objects and messages.
 * Messages and error objects are produced only after ErrorCodeHelper rejects code 0 and codes
 * whose category is undefined or Unknown; only then is the exact code looked up in
 * RalveRiaErrorDictionary.
 */
using System;

using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Data.Models.Cloud;
using EvriLix.Cloud.RalveRia.Utils.Interfaces;

namespace EvriLix.Cloud.RalveRia.Utils
{
    public class RalveRiaErrorHelper : INLCoreErrorHelper
    {
        /// <summary>
        /// Only IsChecksumError compares against this, and only for exact equality.
        /// </summary>
        private const int CHECK_SUM_ERROR_CODE = 102020;
        
        public void FillOutErrorInfo(RalveRiaFileInfo fileInfo, ralveria_bridge.ErrorInfo errorInfo)
        {
            // A null errorInfo leaves fileInfo untouched; any other one, even with Code 0, marks
            // the file Failed below.
            if (errorInfo == null)
            {
                return;
            }
            RalveRiaErrorCategory errorCategory;

            if (!ErrorCodeHelper.TryGetErrorCategory(errorInfo.Code, out errorCategory))
            {
                // The category falls back to Unknown, but Code keeps the raw value.
                errorCategory = RalveRiaErrorCategory.Unknown;
            }

            fileInfo.Error = new RalveRiaError()
            {
                Category = errorCategory,
                Code = errorInfo.Code,
                Details = GenerateErrorMessage(errorInfo.Code)
            };
            fileInfo.FileStatus = FileStatus.Failed;
            fileInfo.SyncStatus = SyncStatus.Uploaded;
        }

        public string GenerateErrorMessage(int ralveRiaErrorCode)
        {
            // Code 0 and undefined or Unknown categories give an empty string, not the
            // dictionary's fallback text; a code in a listed category that is missing from the
            // dictionary gets UnexpectedSyncError instead.
            if (ralveRiaErrorCode == 0)
            {
                return String.Empty;
            }

            if (!ErrorCodeHelper.TryParseErrorCode(ralveRiaErrorCode, out RalveRiaErrorCategory category, out int errorType) || category == RalveRiaErrorCategory.Unknown)
            {
                return String.Empty;
            }

            return RalveRiaErrorDictionary.GetErrorMessage(ralveRiaErrorCode);
        }

        public RalveRiaError GenerateRalveRiaError(int ralveRiaErrorCode)
        {
            // Returns null in the same cases where GenerateErrorMessage returns an empty string.
            if (ralveRiaErrorCode == 0)
            {
                return null;
            }

            if (!ErrorCodeHelper.TryParseErrorCode(ralveRiaErrorCode, out RalveRiaErrorCategory category, out int errorType) || category == RalveRiaErrorCategory.Unknown)
            {
                return null;
            }

            string detailError = RalveRiaErrorDictionary.GetErrorMessage(ralveRiaErrorCode);

            return new RalveRiaError()
            {
                Category = category,
                Code = ralveRiaErrorCode,
                Details = detailError
            };
        }

        public RalveRiaResult ConvertToRalveRiaResult(ralveria_bridge.ErrorInfo errorInfo)
        {
            // Null means no error and gives a default RalveRiaResult; a non-null errorInfo gives
            // Success false even with Code 0, and Error is then null.
            if (errorInfo == null)
            {
                return new RalveRiaResult();
            }

            return new RalveRiaResult()
            {
                Success = false,
                Error = GenerateRalveRiaError(errorInfo.Code)
            };
        }

        public bool IsChecksumError(int ralveRiaErrorCode)
        {
            // Checks the whole code, not just its category.
            return ralveRiaErrorCode == CHECK_SUM_ERROR_CODE;
        }

        /// <summary>
        /// Follows the same null and code-0 behaviour as ConvertToRalveRiaResult, and also carries
        /// the alternate name on failure.
        /// </summary>
        public RalveRiaSyncResult ConvertToRalveRiaSyncResult(ralveria_bridge.ErrorInfo errorInfo, string alternateName)
        {
            if (errorInfo == null)
            {
                return new RalveRiaSyncResult();
            }

            return new RalveRiaSyncResult()
            {
                Success = false,
                AlternativeName = alternateName,
                Error = GenerateRalveRiaError(errorInfo.Code)
            };
        }
    }
}
