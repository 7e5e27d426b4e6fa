/*
 * Pairs a Locker with a list of user email strings, both read-only; JsonResponse is built through
 * its parameterless constructor.
 */
namespace EvriLix.Core.Communication.Models
{
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using EvriLix.Core.Communication.Enums;
    using EvriLix.Data.Lockers;

    public class ShareLockerRequest : JsonResponse
    {
        [JsonConstructor]
        public ShareLockerRequest(Locker locker, List<string> userEmails)
        {
            Locker = locker;
            UserEmails = userEmails;
        }

        public Locker Locker { get; }
        public List<string> UserEmails { get; }
    }
}
