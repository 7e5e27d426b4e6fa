/*
 * Declares a single call that retrieves the classes excluded from Bugsnag reporting.
 */
using EvriLix.Shared.Core;

#nullable enable

namespace EvriLix.Logging;

internal interface IBugsnagExcludedClassesManager
{
    void RetrieveBugsnagExcludedClasses();
}
