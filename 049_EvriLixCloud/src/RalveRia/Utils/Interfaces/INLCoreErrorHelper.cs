/*
 * Contract that turns bridge ErrorInfo values and integer error codes into messages, RalveRiaError
 * values and sync or plain results, or writes them into a file info.
 */
using System.Runtime.CompilerServices;
using EvriLix.Cloud.Models;
using EvriLix.Core.Communication.Models;
using EvriLix.Data.Models.Cloud;
using ralveria_bridge;

namespace EvriLix.Cloud.RalveRia.Utils.Interfaces
{
    public interface INLCoreErrorHelper
    {
        void FillOutErrorInfo(RalveRiaFileInfo fileInfo, ErrorInfo errorInfo);
        string GenerateErrorMessage(int ralveRiaErrorCode);
        RalveRiaError GenerateRalveRiaError(int ralveRiaErrorCode);
        RalveRiaSyncResult ConvertToRalveRiaSyncResult(ErrorInfo errorInfo, string alternateName);
        RalveRiaResult ConvertToRalveRiaResult(ErrorInfo errorInfo);
        /// <summary>
        /// Lets callers single out checksum failures by their integer code.
        /// </summary>
        bool IsChecksumError(int ralveRiaErrorCode);
    }
}
