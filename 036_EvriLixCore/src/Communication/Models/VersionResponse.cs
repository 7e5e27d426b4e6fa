namespace EvriLix.Core.Communication.Models;
using System;

using Newtonsoft.Json;

using EvriLix.Core.Communication.Enums;

/// <summary>
/// Represents version response from the background service.
/// </summary>
public class VersionResponse : JsonResponse
{
    /// <summary>
    /// Gets the response.
    /// </summary>
    public Version ResponseValue;

    /// <summary>
    /// Initializes a new instance of the <see cref="VersionResponse"/> class.
    /// </summary>
    /// <param name="responseValue">Response version data.</param>
    [JsonConstructor]
    public VersionResponse(Version responseValue)
    {
        // Holds the version reported by the service; a null version passes through unchanged.
        ResponseValue = responseValue;
    }
}
