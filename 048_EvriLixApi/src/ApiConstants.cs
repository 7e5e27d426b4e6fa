/*
 * Holds an API key and an event-tracking endpoint URL as compile-time constants.
 */
namespace EvriLix.Api
{
    public static class ApiConstants
    {
        public const string ITERABLE_API_KEY = "YOUR_ITERABLE_API_KEY";
        public const string ITERABLE_API = "https://api.iterable.com/api/events/track";
    }
}
