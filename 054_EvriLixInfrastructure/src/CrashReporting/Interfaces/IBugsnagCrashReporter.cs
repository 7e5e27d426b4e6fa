/*
 * Contract for reporting exceptions to Bugsnag at four severity levels, plus a Register method.
 */
using System;

namespace EvriLix.Infrastructure.CrashReporting.Interfaces
{
    public interface IBugsnagCrashReporter
    {
        void Register();
        void Fatal(Exception e);
        void Error(Exception e);
        void Warning(Exception e);
        void Info(Exception e);
    }
}
