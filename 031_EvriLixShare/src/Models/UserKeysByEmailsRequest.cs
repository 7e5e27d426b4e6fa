/*
 * Request body that UserShareRequestAggregator builds from the accepted recipient emails to look
 * up their keys.
 */
using Newtonsoft.Json;

namespace EvriLix.Share.Models
{
    public class UserKeysByEmailsRequest
    {
        [JsonProperty("emails")]
        public string[] Emails { get; set; }
    }
}
