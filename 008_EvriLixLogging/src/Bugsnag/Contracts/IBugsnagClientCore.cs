/*
 * Contract for reporting exceptions with handled state, stopping delivery and flushing.
 */
using System;
using Bugsnag.Payload;

namespace EvriLix.Logging.Bugsnag.Contracts;

interface IBugsnagClientCore
{
    void NotifySafe(System.Exception e, HandledState handledState);
    bool StopDelivery();
    bool FlushReports(TimeSpan timeout);
}
