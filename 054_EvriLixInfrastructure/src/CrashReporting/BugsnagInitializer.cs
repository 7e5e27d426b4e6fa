/*
 * Lazily creates one BugsnagCrashReporter, keeps it in a static field and returns it on every
 * later call.
 */
using EvriLix.Infrastructure.CrashReporting.Interfaces;

namespace EvriLix.Infrastructure.CrashReporting;

public static class BugsnagInitializer
{
    private static IBugsnagCrashReporter? _reporter;

    public static IBugsnagCrashReporter GetInstance()
    {
        return _reporter ?? (_reporter = new BugsnagCrashReporter());
    }
}
