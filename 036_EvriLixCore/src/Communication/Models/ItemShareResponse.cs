/*
 * Returns a sequence of NotificationItem shares together with the error code and message handled
 * by JsonResponse.
 */
namespace EvriLix.Core.Communication.Models;

using System.Collections.Generic;

using Newtonsoft.Json;

using EvriLix.Core.Communication.Enums;
using EvriLix.Data.Config;

public class ItemShareResponse : JsonResponse
{
    public IEnumerable<NotificationItem> Shares { get; }

    [JsonConstructor]
    public ItemShareResponse(ErrorCode errorCode, string errorMessage, IEnumerable<NotificationItem> shares) : base(errorCode, errorMessage)
    {
        this.Shares = shares;
    }

    /// <summary>
    /// Success shortcut that chains to the full constructor with ErrorCode.NoError and a null
    /// message.
    /// </summary>
    public ItemShareResponse(IEnumerable<NotificationItem> shares) : this(ErrorCode.NoError, null, shares) { }
}
