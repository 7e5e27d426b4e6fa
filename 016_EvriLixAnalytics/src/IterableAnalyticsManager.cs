/*
 * Posts analytics events to an Iterable proxy as JSON through the analytics client, but only when
 * the user setting for sharing statistics is on.
 */
using Newtonsoft.Json;
using EvriLix.Api.Interface;
using EvriLix.Core.Analytics;
using EvriLix.Core.Contracts;
using EvriLix.SystemBase.Utils;
using System.Net.Http;
using System.Text;

namespace EvriLix.Analytics
{
    [AppScope(Scope.Singleton, true, AppUsing.Network)]
    public class IterableAnalyticsManager : IIterableAnalyticsManager
    {
        private const string MEDIA_TYPE = "application/json";

        private readonly IUserSettingsManager _userSettingsManager;
        private readonly IAnalyticsClient _analyticsClient;

        public IterableAnalyticsManager(IUserSettingsManager userSettingsManager, IAnalyticsClient analyticsClient)
        {
            _userSettingsManager = userSettingsManager;
            _analyticsClient = analyticsClient;
        }

        public void TriggerIterableEvent(IterableEvent eventData)
        {
            // With sharing off, the event is dropped before any serialization or network call.
            if (!_userSettingsManager.GetShareStats())
            {
                return;
            }

            // The event is serialized with Newtonsoft's default settings and sent as UTF-8
            // application/json.
            var content = new StringContent(JsonConvert.SerializeObject(eventData), Encoding.UTF8, MEDIA_TYPE);
            _analyticsClient.PostEventToIterableProxy(content);
        }
    }
}
