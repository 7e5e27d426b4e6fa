/*
 * Collects fixed analytics settings in one static class: staging and production endpoint
 * addresses, the placeholder text for a missing value, two sending intervals, the expected
 * versions of the Moose library and worker, and the DLL file names for the app and worker
 * libraries and their C# counterparts.
 */
using EvriLix.Core.Extensions;

namespace EvriLix.Core.Analytics
{
    public static class AnalyticsConstants
    {
        public const string MOOSE_STAGING_ENDPOINT = "https://analytics-staging.example";
        public const string MOOSE_PRODUCTION_ENDPOINT = "https://analytics.example";
        public const string NOT_AVAILABLE_VALUE = "N/A";
        public const int SINGLE_EVENT_SENDING_INTERVAL = 500;
        public const int EVENT_SEQUENCE_SENDING_INTERVAL = 500;
        public const string EXPECTED_MOOSE_VERSION = "0.15.0";
        public const string EXPECTED_MOOSE_WORKER_VERSION = "0.15.0";
        public const int SINGLE_FILE_COUNT = 1;
        public const int UNSPECIFIED_VALUE = -1;
        public const string MOOSE_EVRILIX_APP_LIB_NAME = "moosedalnerio.dll";
        public const string MOOSE_EVRILIX_APP_CSHARP_LIB_NAME = "moosedalneriocsharp.dll";
        public const string MOOSE_WORKER_LIB_NAME = "mooseworker.dll";
        public const string MOOSE_WORKER_CSHARP_LIB_NAME = "mooseworkercsharp.dll";
    }
}
