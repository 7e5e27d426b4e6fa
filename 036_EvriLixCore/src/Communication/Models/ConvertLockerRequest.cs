/*
 * Pairs a Locker with a destination string, both set once, so Json.NET rebuilds this read-only
 * pair through the marked constructor.
 */
using Newtonsoft.Json;
using EvriLix.Data.Lockers;

namespace EvriLix.Core.Communication.Models
{
    public class ConvertLockerRequest
    {
        [JsonConstructor]
        public ConvertLockerRequest(Locker lockerToConvert, string destination)
        {
            LockerToConvert = lockerToConvert;
            Destination = destination;
        }

        public Locker LockerToConvert { get; }

        public string Destination { get; }
    }
}
