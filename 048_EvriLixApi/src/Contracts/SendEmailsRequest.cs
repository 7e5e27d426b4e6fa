/*
 * Request body made of recipient addresses plus their metadata.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace EvriLix.Api.Contracts
{
    public class SendEmailsRequest
    {
        public SendEmailsRequest(IList<string> emails, SendEmailsMetadata metadata)
        {
            Metadata = metadata;
            // Copies the given addresses into the owned list, so later changes to the caller's
            // list are not reflected; a null list throws.
            Emails.AddRange(emails);
        }

        [JsonProperty("emails")] public List<string> Emails { get; } = new List<string>();

        [JsonProperty("metadata")] public SendEmailsMetadata Metadata { get; }
    }
}
