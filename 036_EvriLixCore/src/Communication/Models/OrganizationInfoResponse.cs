/*
 * Wraps one OrganizationInfo as the public ResponseValue field; JsonResponse is built through its
 * parameterless constructor.
 */
namespace EvriLix.Core.Communication.Models;

using Newtonsoft.Json;

using EvriLix.Core.Communication.Enums;
using EvriLix.Data.Models.Organization;

public class OrganizationInfoResponse : JsonResponse
{
    public OrganizationInfo ResponseValue;

    [JsonConstructor]
    public OrganizationInfoResponse(OrganizationInfo responseValue)
    {
        this.ResponseValue = responseValue;
    }
}
