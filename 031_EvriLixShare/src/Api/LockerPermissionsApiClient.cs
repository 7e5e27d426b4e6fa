/*
 * Sends a permissions change for one identity key as a PUT and raises an ApiException, built from
 * the parsed error body, for any response other than 200. The HTTP client is taken from the token
 * handler once, in the constructor, and is reused by every call.
 */
using Newtonsoft.Json;
using EvriLix.Api;
using EvriLix.Api.Utility;
using EvriLix.Share.Contracts;
using EvriLix.Share.Models;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace EvriLix.Share.Api
{
    public class LockerPermissionsApiClient : ApiClientBase, ILockerPermissionsApiClient
    {
        private readonly HttpClient _client;
       
        public LockerPermissionsApiClient(ITokenHandler tokenHandler, Logging.Interfaces.IMelranexLogger logger)
            : base(tokenHandler, logger)
        {
            _client = tokenHandler.GetClient();
        }

        public async Task ChangePermissions(string timestamp, Guid identityKeyId, PermissionsChangeRequest request)
        {
            StringContent content = request.SerializeContent();
            // The timestamp travels as a header on the content, so it goes out with the serialized
            // request body.
            content.Headers.Add("X-Authorization-Timestamp", timestamp);
            
            using HttpResponseMessage response = await _client.PutAsync($"v1/users/self/identities/{identityKeyId}/permissions", content);

            // Only 200 counts as success, so a 201 or 204 would also throw here.
            if (response.StatusCode != HttpStatusCode.OK)
                throw new ApiException(await ParseError(response));
        }
    }
}
