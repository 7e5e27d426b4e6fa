using System;

using Bugsnag;
using Bugsnag.Payload;
using Exception = System.Exception;

using EvriLix.Shared.Data;

namespace EvriLix.Logging
{
    /// <summary>
    /// Minimal Bugsnag client surface used for delivery, stopping and flushing.
    /// </summary>
    internal interface IBugsnagClientCore
    {
        /// <param name="e">The exception to notify</param>
        /// <param name="handledState">The handled state of the error being reported to Bugsnag.</param>
        void NotifySafe(Exception e, HandledState handledState);

        /// <summary>
        /// Returns whether delivery was stopped.
        /// </summary>
        bool StopDelivery();

        /// <summary>
        /// Let the underlying client try to flush its delivery queue.
        /// </summary>
        /// <param name="timeout">Time out for flushing the delivery queue</param>
        bool FlushReports(TimeSpan timeout);
    }
}
