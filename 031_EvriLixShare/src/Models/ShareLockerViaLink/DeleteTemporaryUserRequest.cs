/*
 * Request body naming the temporary user to delete; the property is sent as "identity_id".
 */
using Newtonsoft.Json;
using System;

namespace EvriLix.Share.Models.ShareLockerViaLink
{
    public class DeleteTemporaryUserRequest
    {
        [JsonProperty("identity_id")]
        public Guid TemporaryUserId { get; set; }
    }
}
