using System;
using EvriLix.Analytics.Enums;

namespace EvriLix.Analytics.LibMoose
{
    /// <summary>
    /// Parsing results from moose libs
    /// </summary>
    static class ResultHelper
    {
        /// <summary>
        /// Parse result from moose worker into WorkerResult enum value.
        /// It could be unknown result.
        /// </summary>
        /// <param name="libResponse">Result from moose library.</param>
        /// <returns>WorkerResult enum value.</returns>
        public static WorkerResult ParseWorkerResult(uint libResponse)
        {
            // The uint is cast to int before the lookup because Enum.IsDefined needs a value of
            // the enum's underlying type; an int-backed enum would throw otherwise.
            if (Enum.IsDefined(typeof(WorkerResult), (int)libResponse))
            {
                return (WorkerResult)libResponse;
            }

            // Any code the enum does not define maps to Unknown instead of an undefined enum
            // value.
            return WorkerResult.Unknown;
        }

        /// <summary>
        /// Parse result from moose evrilix app into AnalyticsAppResult enum value.
        /// </summary>
        /// <param name="libResponse">Result from moose library</param>
        /// <returns>AnalyticsAppResult</returns>
        public static AnalyticsAppResult ParseAnalyticsAppResult(uint libResponse)
        {
            if (Enum.IsDefined(typeof(AnalyticsAppResult), (int)libResponse))
            {
                return (AnalyticsAppResult)libResponse;
            }

            // Codes outside the enum, including the wrapper's exception code, come back as Unknown
            // unless the enum defines them.
            return AnalyticsAppResult.Unknown;
        }
    }
}
