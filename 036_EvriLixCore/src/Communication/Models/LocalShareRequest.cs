/*
 * Carries a path and an email string as read-only values; the JsonResponse base is built through
 * its parameterless constructor.
 */
namespace EvriLix.Core.Communication.Models
{
    using Newtonsoft.Json;
    using EvriLix.Core.Communication.Enums;

    public class LocalShareRequest : JsonResponse
    {
        [JsonConstructor]
        public LocalShareRequest(string path, string email)
        {
            Path = path;
            Email = email;
        }

        public string Path { get; }

        public string Email { get; }
    }
}
