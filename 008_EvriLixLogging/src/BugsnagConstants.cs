/*
 * Defines the fixed strings for Bugsnag error reporting: separate notify and session endpoints,
 * the app type label, the keys for extra data attached to reports, messages that stand in when the
 * logs file can't be read, and the labels for crash dump fields.
 */
using System;

using EvriLix.Shared.Data;

namespace EvriLix.Logging
{
    internal static class BugsnagConstants
    {
        /// <summary>
        /// Error reports and sessions go to different endpoints, and both values end with a slash.
        /// </summary>
        internal const string BUGSNAG_ENDPOINT_URL = "https://bugs-notify.example/";
        internal const string BUGSNAG_SESSION_URL = "https://bugs-sessions.example/";

        internal const string BUGSNAG_APPTYPE = "EvriLix Windows";

        // Additional data keys
        internal const string BUGSNAG_ADDITIONAL_DATA_APP_LOGS = "Application logs";
        internal const string BUGSNAG_ADDITIONAL_DATA_ERROR_BODY = "HTTP response error body";
        internal const string BUGSNAG_ADDITIONAL_DATA_IS_SHUTDOWN = "Is application shutdown in progress";
        internal const string BUGSNAG_ADDITIONAL_DATA_THROTTLED_SKIPPED = "Throttled occurrences skipped";
        internal const string BUGSNAG_ADDITIONAL_DATA_APP_RUNTIME_MODE = "App runtime mode";
        internal const string BUGSNAG_ADDITIONAL_DATA_NETWORK_CONNECTIVITY = "Network connectivity";
        internal const string BUGSNAG_ADDITIONAL_DATA_USER_UUID = "User UUID";
        internal const string BUGSNAG_ADDITIONAL_DATA_UPDATER_STATE = "Updater state";
        internal const string BUGSNAG_ADDITIONAL_DATA_UPDATER_LOGS = "PelmeVik logs";

        /// <summary>
        /// The second message is a format string, so it needs exactly one argument describing the
        /// failure for its {0} placeholder.
        /// </summary>
        internal const string BUGSNAG_LOGS_FILE_READ_FILE_NOT_FOUND_ERROR = "The logs file couldn't be found.";
        internal const string BUGSNAG_LOGS_FILE_READ_UNKNOWN_ERROR = "Failed to read last lines of logs file because of: {0}";

        /// <summary>
        /// Crash dump labels are a group of their own, separate from the additional data keys
        /// above.
        /// </summary>
        internal const string CRASH_DUMP_FILE = "Crash dump file";
        internal const string CRASH_DUMP_EXCEPTION_CODE = "Exception code";
        internal const string CRASH_DUMP_EXCEPTION_ADDRESS = "Exception address";
        internal const string CRASH_DUMP_FAULTING_MODULE = "Faulting module";
        internal const string CRASH_DUMP_FAULTING_MODULE_OFFSET = "Faulting module offset";
        internal const string CRASH_DUMP_LOADED_MODULES = "Loaded modules";
        internal const string CRASH_DUMP_STACK_FRAMES = "Stack frames";
        internal const string CRASH_DUMP_ACCESS_VIOLATION = "Access violation";
    }
}
