/*
 * JSON body carrying the email addresses to validate under the key "emails".
 */
using Newtonsoft.Json;

namespace EvriLix.Share.Models
{
    public class EmailsValidationRequest
    {
        [JsonProperty("emails")]
        public string[] Emails { get; set; }
    }
}
