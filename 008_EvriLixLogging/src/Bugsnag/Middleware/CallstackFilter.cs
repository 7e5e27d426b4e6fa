/*
 * Marks stack frames of specially attributed classes as outside the project.
 * RetrieveBugsnagExcludedClasses scans every loaded assembly for types carrying
 * ExcludeFromCallstackInBugsnagAttribute and stores their full names. UpdateReport then clears
 * InProject on each frame whose method name starts with one of those names. The scan must run
 * before reports arrive, because an empty list leaves every frame unchanged.
 */
using System.Reflection;
using Bugsnag.Payload;
using Microsoft.Extensions.Logging;
using EvriLix.Logging.Bugsnag.Contracts;
using EvriLix.Shared.Core.Attributes;

namespace EvriLix.Logging.Bugsnag.Middleware;

class CallstackFilter : IBugsnagReportProcessor, IBugsnagExcludedClassesManager
{
    private readonly ILogger<CallstackFilter> _logger;
    /// <summary>
    /// Filled only by the scan; a repeated scan appends duplicates, which only add redundant prefix
    /// checks.
    /// </summary>
    private readonly List<string> _excludedClasses = new();

    public CallstackFilter(ILogger<CallstackFilter> logger)
    {
        _logger = logger;
    }

    public void RetrieveBugsnagExcludedClasses()
    {
        try
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                // The per-assembly try means an assembly whose types fail to load is logged and
                // skipped while the remaining assemblies are still scanned.
                try
                {
                    Type[] assemblyTypes = assembly.GetTypes();

                    foreach (Type type in assemblyTypes)
                    {
                        ExcludeFromCallstackInBugsnagAttribute? attribute = type.GetCustomAttribute<ExcludeFromCallstackInBugsnagAttribute>();
                        if (attribute != null && type.FullName != null)
                        {
                            _excludedClasses.Add(type.FullName);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    _logger.LogError(ex, "Something went wrong when processing types in assembly {Assembly}", assembly.FullName);
                }
            }
        }
        catch (System.Exception ex)
        {
            _logger.LogError(ex, "Something went wrong when loading assemblies");
        }
    }

    public bool ShouldProcess()
    {
        return true;
    }

    public void UpdateReport(Report report)
    {
        foreach (StackTraceLine? stackTraceLine in report.Event.Exceptions.SelectMany(x => x.StackTrace))
        {
            if (_excludedClasses.Any(stackTraceLine!.MethodName.StartsWith))
            {
                stackTraceLine.InProject = false;
            }
        }
    }
}
