/*
 * Specializes EvriLix.Data.User for the API reply by overriding properties to give them JSON names
 * and converters. Salt uses UrlSafeBase64Converter, unlike the OriginalBase64Converter on the
 * organization key fields. Each organization member is read through ConcreteTypeConverter into the
 * internal classes from the Organization contracts.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using EvriLix.Api.Contracts.Organization;
using EvriLix.Core.Json;
using EvriLix.Data;
using EvriLix.Data.Contracts.Organization;

namespace EvriLix.Api.Contracts.User
{
    public class ApiUser : EvriLix.Data.User
    {
        [JsonProperty("salt")]
        [JsonConverter(typeof(UrlSafeBase64Converter))]
        public override byte[] Salt { get; set; }

        /// <summary>
        /// The collections use IEnumerable of the concrete class, which fits the interface-typed
        /// property through covariance.
        /// </summary>
        [JsonProperty("organization_settings")]
        [JsonConverter(typeof(ConcreteTypeConverter<IEnumerable<UserOrganizationSetting>>))]
        public override IEnumerable<IUserOrganizationSetting> OrganizationSettings { get; set; }

        [JsonProperty("organization_invites")]
        [JsonConverter(typeof(ConcreteTypeConverter<IEnumerable<UserOrganizationInvite>>))]
        public override IEnumerable<IUserOrganizationInvite> OrganizationInvites { get; set; }

        [JsonProperty("organization_user")]
        [JsonConverter(typeof(ConcreteTypeConverter<OrganizationUser>))]
        public override IOrganizationUser OrganizationUser { get; set; }

        [JsonProperty("organization_key")]
        [JsonConverter(typeof(ConcreteTypeConverter<UserOrganizationKey>))]
        public override IUserOrganizationKey OrganizationKey { get; set; }
    }
}
