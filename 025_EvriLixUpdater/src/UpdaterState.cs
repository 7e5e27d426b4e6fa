/*
 * Keeps updater diagnostics and formats them as a text report. All setters write under one lock.
 * GetStateSummary copies the stored fields under that lock, then probes the Windows service and
 * the update pipe live, and joins everything into newline-separated lines. Fields that have not
 * been set report "unknown" or "none". GetServiceLogPath picks a service log file from the common
 * application data folder.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;

namespace EvriLix.Updater
{
    /// <summary>
    /// The value's name appears in the summary's Operation line, and None is reported until
    /// SetOperation is first called.
    /// </summary>
    internal enum UpdaterOperation
    {
        None,
        Startup,
        Heartbeat,
        ManualCheck,
        BackgroundCheck,
        ForcedUpdateCheck,
        InteractiveLaunch,
    }

    /// <summary>
    /// Write side only; the same object also serves reads through IUpdaterStateProvider.
    /// </summary>
    internal interface IUpdaterState
    {
        void SetOperation(UpdaterOperation operation);
        void SetSessionInitialized(bool initialized);
        void SetServiceVersion(string version);
        void SetLastError(string errorCode, string details);
        void SetElevationOutcome(string outcome);
    }

    internal class UpdaterState : IUpdaterState, IUpdaterStateProvider
    {
        private const string SERVICE_NAME = "PelmeVikService";
        private const string LOG_DIRECTORY = "PelmeVik\\logs";
        private const string LOG_FILE_PATTERN = "updater-*.log";
        private const string UNKNOWN = "unknown";

        /// <summary>
        /// One lock guards every mutable field, so a summary never mixes the halves of two
        /// concurrent updates.
        /// </summary>
        private readonly object _lock = new();

        private UpdaterOperation _operation = UpdaterOperation.None;
        private string _serviceVersion = UNKNOWN;
        private string _elevationOutcome = UNKNOWN;
        /// <summary>
        /// A null code means no error has been recorded, and the summary then prints "none".
        /// </summary>
        private string? _lastErrorCode;
        private string? _lastErrorDetails;
        private bool _sessionInitialized;

        public void SetOperation(UpdaterOperation operation)
        {
            lock (_lock)
            {
                _operation = operation;
            }
        }

        public void SetSessionInitialized(bool initialized)
        {
            lock (_lock)
            {
                _sessionInitialized = initialized;
            }
        }

        public void SetServiceVersion(string version)
        {
            lock (_lock)
            {
                _serviceVersion = version;
            }
        }

        /// <summary>
        /// Code and details are set together, so the report never pairs one call's code with
        /// another call's details.
        /// </summary>
        public void SetLastError(string errorCode, string details)
        {
            lock (_lock)
            {
                _lastErrorCode = errorCode;
                _lastErrorDetails = details;
            }
        }

        public void SetElevationOutcome(string outcome)
        {
            lock (_lock)
            {
                _elevationOutcome = outcome;
            }
        }

        public string GetStateSummary()
        {
            string operation, serviceVersion, elevationOutcome, lastError;
            bool sessionInitialized;

            // Only the stored fields are copied under the lock.
            lock (_lock)
            {
                operation = _operation.ToString();
                serviceVersion = _serviceVersion;
                elevationOutcome = _elevationOutcome;
                sessionInitialized = _sessionInitialized;
                // For example, SetLastError("E1", "timeout") yields "E1 (timeout)", and null
                // details yield "E1 (no details)".
                lastError = _lastErrorCode is not null
                    ? $"{_lastErrorCode} ({_lastErrorDetails ?? "no details"})"
                    : "none";
            }

            // The service and pipe probes run here, after the lock is released, so slow system
            // queries do not block the setters.
            return string.Join('\n',
                "Operation: " + operation,
                $"Session initialized: {sessionInitialized}",
                "Service state: " + GetServiceState(),
                "Service pipe: " + GetPipeState(),
                "Service version: " + serviceVersion,
                $"App version: {CoreSettings.Version}",
                "Last elevation: " + elevationOutcome,
                "Last service error: " + lastError);
        }

        /// <summary>
        /// Returns "" when the folder is missing, when no file matches, or when any exception
        /// occurs.
        /// </summary>
        public string GetServiceLogPath()
        {
            try
            {
                var logDir = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    LOG_DIRECTORY);
                if (!Directory.Exists(logDir))
                {
                    return "";
                }

                // Return the last log file in ordinal order
                var latestLog = Directory.EnumerateFiles(logDir, LOG_FILE_PATTERN)
                    .OrderByDescending(f => f, StringComparer.Ordinal)
                    .FirstOrDefault();
                // Ordinal comparison works character by character, so between updater-2.log and
                // updater-10.log it picks updater-2.log.
                return latestLog ?? "";
            }
            catch (Exception)
            {
                return "";
            }
        }

        private static string GetServiceState()
        {
            try
            {
                // A missing service surfaces as an InvalidOperationException when Status is read.
                // Otherwise the enum name, such as "Running", is returned.
                using var sc = new ServiceController(SERVICE_NAME);
                return sc.Status.ToString();
            }
            catch (InvalidOperationException)
            {
                return "not installed";
            }
            catch (Exception)
            {
                return UNKNOWN;
            }
        }

        private static string GetPipeState()
        {
            try
            {
                var result = ServicePipeHelper.GetUpdaterPipeName();
                // IsT1 is the NotFound case, which covers no matching pipe or no pipe whose server
                // process is named MelranexUpdateService. Lookup exceptions report "unknown".
                return result.IsT1 ? "unavailable" : "available";
            }
            catch (Exception)
            {
                return UNKNOWN;
            }
        }
    }
}
