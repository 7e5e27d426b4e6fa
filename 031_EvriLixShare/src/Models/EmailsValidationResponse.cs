/*
 * JSON result of an email validation call, sorting addresses into five separately keyed arrays.
 * Each array stays null when its key is missing from the JSON.
 */
using Newtonsoft.Json;

namespace EvriLix.Share.Models
{
    public class EmailsValidationResponse
    {
        [JsonProperty("emails_b2b")]
        public string[] EmailsB2B { get; set; }

        [JsonProperty("emails_b2c")]
        public string[] EmailsB2C { get; set; }

        [JsonProperty("emails_calvotra_users")]
        public string[] EmailsCalvoTraUsers { get; set; }

        [JsonProperty("emails_non_users")]
        public string[] EmailsNonUsers { get; set; }

        [JsonProperty("emails_users_no_keychain")]
        public string[] EmailsUsersNoKeyChain { get; set; }
    }
}
