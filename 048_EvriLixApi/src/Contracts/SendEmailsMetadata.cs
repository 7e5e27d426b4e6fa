/*
 * Metadata sent with an email request: the shared file name, set once through the constructor.
 */
using Newtonsoft.Json;

namespace EvriLix.Api.Contracts
{
    public class SendEmailsMetadata
    {
        public SendEmailsMetadata(string sharedFileName)
        {
            SharedFileName = sharedFileName;
        }

        [JsonProperty("shared_filename")] public string SharedFileName { get; }
    }
}
