using Newtonsoft.Json;

namespace EvriLix.Core.Analytics
{
    /// <summary>
    /// An event for Iterable's track endpoint: the action that happened and the user it happened to.
    /// <see cref="IIterableAnalyticsManager"/> sends it as the JSON body.
    /// </summary>
    public class IterableEvent
    {
        [JsonProperty("eventName")]
        public string EventName { get; }

        [JsonProperty("email")]
        public string Email { get; }

        public IterableEvent(string eventName, string email)
        {
            EventName = eventName;
            Email = email;
        }
    }
}
