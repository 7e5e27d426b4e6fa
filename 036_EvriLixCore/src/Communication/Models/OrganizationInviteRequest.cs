/*
 * Carries a sequence of OrganizationInfo invitations with the JsonResponse error fields; the
 * shortcut constructors chain down to the JSON one with NoError and a null message.
 */
namespace EvriLix.Core.Communication.Models;

using System.Collections.Generic;

using Newtonsoft.Json;

using EvriLix.Core.Communication.Enums;
using EvriLix.Data.Models.Organization;

public class OrganizationInviteRequest : JsonResponse
{
    public IEnumerable<OrganizationInfo> Invitations { get; set; }

    [JsonConstructor]
    public OrganizationInviteRequest(ErrorCode errorCode, string errorMessage, IEnumerable<OrganizationInfo> invitations) : base(errorCode, errorMessage)
    {
        this.Invitations = invitations;
    }

    public OrganizationInviteRequest(IEnumerable<OrganizationInfo> invitations) : this(ErrorCode.NoError, null, invitations) { }

    /// <summary>
    /// A single invitation is wrapped in a one-element array, so Invitations is never null through
    /// this path even when invitation is.
    /// </summary>
    public OrganizationInviteRequest(OrganizationInfo invitation) : this(new OrganizationInfo[] { invitation }) { }
}
