/*
 * Picks one of the UrlConstants.ResiliencyUrls addresses at random on each call. Retry attempts
 * may therefore land on different servers or repeat one.
 */
using System;
using EvriLix.Data.Defaults;
using EvriLix.SystemBase.Utils;

namespace EvriLix.FeatureToggle.Resiliency
{
    [AppScope(Scope.Logon)]
    public class ResiliencyUrlProvider : IResiliencyUrlProvider
    {
        private readonly Random _random;

        public ResiliencyUrlProvider()
        {
            _random = new Random(DateTime.Now.Millisecond);
        }

        public ResiliencyUrl Get()
        {
            // Next(n) returns a value from 0 to n-1, so every index is in range. An empty list
            // throws on the lookup.
            var index = _random.Next(UrlConstants.ResiliencyUrls.Length);

            return new ResiliencyUrl(UrlConstants.ResiliencyUrls[index]);
        }
    }
}
