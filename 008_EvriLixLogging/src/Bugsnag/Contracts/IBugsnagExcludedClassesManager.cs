/*
 * Contract for gathering class names to exclude from reported call stacks.
 */
namespace EvriLix.Logging.Bugsnag.Contracts;

interface IBugsnagExcludedClassesManager
{
    void RetrieveBugsnagExcludedClasses();
}
