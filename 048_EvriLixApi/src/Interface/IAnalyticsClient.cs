/*
 * Contract for sending analytics events to three endpoints; the Moose variant is synchronous and
 * returns an int.
 */
using System.Net.Http;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvriLix.Api.Interface
{
    public interface IAnalyticsClient
    {
        Task PostEventToAnalyticsProxy(List<KeyValuePair<string, string>> eventData);
        Task PostEventToIterableProxy(StringContent eventData);
        int PostEventToMooseAnalytics(string contentType, string userAgent, string body);
    }
}
