/*
 * Returns a list of shared-user strings and a KeyChainRetrieveSuccess flag alongside the
 * JsonResponse error fields.
 */
namespace EvriLix.Core.Communication.Models;

using System.Collections.Generic;

using Newtonsoft.Json;

using EvriLix.Core.Communication.Enums;

/// <summary>
/// Represents ShareList response from the background service.
/// </summary>
public class ShareListResponse : JsonResponse
{
    [JsonConstructor]
    public ShareListResponse(ErrorCode errorCode, string errorMessage, List<string> sharedUsers, bool keyChainRetrieveSuccess) : base(errorCode, errorMessage)
    {
        SharedUsers = sharedUsers;
        KeyChainRetrieveSuccess = keyChainRetrieveSuccess;
    }

    /// <summary>
    /// keyChainRetrieveSuccess defaults to true, so callers pass false only to signal a failed key
    /// chain retrieval; the error code stays NoError either way.
    /// </summary>
    public ShareListResponse(List<string> sharedUsers, bool keyChainRetrieveSuccess = true) : base(ErrorCode.NoError, null)
    {
        SharedUsers = sharedUsers;
        KeyChainRetrieveSuccess = keyChainRetrieveSuccess;
    }

    public List<string> SharedUsers { get; }

    public bool KeyChainRetrieveSuccess { get; }
}
