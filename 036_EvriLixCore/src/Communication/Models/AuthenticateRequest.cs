/*
 * Carries a LoginType, set once at construction and read-only, as a JSON message deriving from
 * JsonResponse.
 */
namespace EvriLix.Core.Communication.Models
{
    using Newtonsoft.Json;
    using EvriLix.Data.Enums;

    public class AuthenticateRequest : JsonResponse
    {
        [JsonConstructor]
        public AuthenticateRequest(LoginType loginType)
        {
            LoginType = loginType;
        }

        public LoginType LoginType { get; }
    }
}
