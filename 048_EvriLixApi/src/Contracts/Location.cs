/*
 * Country code read from JSON; the marked constructor lets Newtonsoft set CountryCode, which has
 * no setter.
 */
using Newtonsoft.Json;

namespace EvriLix.Api.Contracts
{
    public class Location
    {
        [JsonConstructor]
        public Location(string countryCode)
        {
            CountryCode = countryCode;
        }

        [JsonProperty("country_code")] public string CountryCode { get; }
    }
}
