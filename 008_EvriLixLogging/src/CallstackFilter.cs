/*
 * Scans every loaded assembly for classes marked with ExcludeFromCallstackInBugsnagAttribute and
 * records their full names. As a report processor, it then marks every stack frame whose method
 * name starts with one of those names as not in project. Only assemblies already loaded when
 * RetrieveBugsnagExcludedClasses runs are scanned. Reports built before that call see an empty
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Bugsnag.Payload;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Core;

namespace EvriLix.Logging;

class CallstackFilter : IBugsnagExcludedClassesManager, IBugsnagReportProcessor
{
    private readonly ILogger<CallstackFilter> _logger;
    /// <summary>
    /// Filled only by RetrieveBugsnagExcludedClasses and read on every report.
    /// </summary>
    private readonly List<string> _excludedClasses = [];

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
                // The per-assembly catch means an assembly whose types cannot be enumerated is
                // logged and skipped, and the remaining assemblies are still scanned.
                try
                {
                    foreach (Type classType in assembly.GetTypes())
                    {
                        if (classType.GetCustomAttribute<ExcludeFromCallstackInBugsnagAttribute>() != null
                            && classType.FullName != null)
                        {
                            _excludedClasses.Add(classType.FullName);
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

    public bool ShouldProcess() => true;

    public void UpdateReport(Report report)
    {
        foreach (StackTraceLine traceLine in report.Event.Exceptions.SelectMany(x => x.StackTrace))
        {
            // This is a prefix match on the frame's method name. An excluded name A.B therefore
            // also matches a frame whose method name is A.BC.Run.
            if (_excludedClasses.Any(traceLine.MethodName.StartsWith))
            {
                traceLine.InProject = false;
            }
        }
    }
}
