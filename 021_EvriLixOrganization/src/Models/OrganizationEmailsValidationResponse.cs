/*
 * JSON response that sorts the requested emails into named buckets; B2BUserEmailValidator indexes
 * its validation map directly with each email listed here, so every address returned must be one
 * that was sent.
 */
using Newtonsoft.Json;

namespace EvriLix.Organization.Models
{
    public class OrganizationEmailsValidationResponse
    {
        /// <summary>
        /// Emails in the caller's own organization; the validator gives these a plain
        /// SameOrganization entry whatever the guest sharing setting.
        /// </summary>
        [JsonProperty("emails_belong_to_organization")]
        public string[] EmailsBelongToOrganization { get; set; }
        
        [JsonProperty("emails_belong_to_other_organization")]
        public string[] EmailsBelongToOtherOrganization { get; set; }

        [JsonProperty("emails_b2c")]
        public string[] EmailsB2C { get; set; }
        
        [JsonProperty("emails_invited_to_organization")]
        public string[] EmailsInvitedToOrganization { get; set; }
        
        [JsonProperty("emails_invited_to_other_organizations")]
        public string[] EmailsInvitedToOtherOrganizations { get; set; }
        
        /// <summary>
        /// This bucket and the next two, along with both invited buckets, all map to the
        /// NonExistingUser error in the validator.
        /// </summary>
        [JsonProperty("emails_calvotra_users")]
        public string[] EmailsCalvoTraUsers { get; set; }
        
        [JsonProperty("emails_users_no_keychain")]
        public string[] EmailsUsersNoKeyChain { get; set; }

        [JsonProperty("emails_non_users")]
        public string[] EmailsNonUsers { get; set; }

    }
}
