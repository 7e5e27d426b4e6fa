/*
 * Holds one server address, parsed once into the host, port and scheme that get spliced into
 * requests. It also carries a settable per-attempt timeout that defaults to Constants.TimeoutTime.
 * An address that Uri cannot parse throws in the constructor.
 */
using System;
using EvriLix.Data.Defaults;

namespace EvriLix.FeatureToggle.Resiliency
{
    public class ResiliencyUrl
    {
        private readonly Uri _uri;

        public TimeSpan RequestTimeout { get; set; } = Constants.TimeoutTime;

        public ResiliencyUrl(string baseUrl)
        {
            _uri = new Uri(baseUrl);
        }

        public string BaseUrl => _uri.Host;

        public int Port => _uri.Port;

        public string Scheme => _uri.Scheme;
    }
}
