/*
 * Adds the logical processor count, total physical memory in whole gigabytes and the process
 * working set in megabytes to every report. The first two are held in Lazy fields for the
 * instance's lifetime; the working set is read fresh on each report. Any failure is logged as a
 * warning, and the report keeps whatever metadata was already added.
 */
using System;
using System.Diagnostics;
using System.Management;
using Bugsnag.Payload;
using Microsoft.Extensions.Logging;

namespace EvriLix.Logging;

class ResourceProcessor : IBugsnagReportProcessor
{
    private readonly ILogger<ResourceProcessor> _logger;

    private readonly Lazy<int> _lazyLogicalProcessors =
        new(Environment.ProcessorCount);

    private readonly Lazy<ulong> _lazyTotalPhysicalMemoryInGb =
        new(RetrievePhysicalMemoryInGb);

    public ResourceProcessor(ILogger<ResourceProcessor> logger)
    {
        _logger = logger;
    }

    public bool ShouldProcess() => true;

    public void UpdateReport(Report report)
    {
        try
        {
            report.Event.Metadata["LogicalProcessors"] = _lazyLogicalProcessors.Value;
            report.Event.Metadata["TotalPhysicalMemory"] = $"{_lazyTotalPhysicalMemoryInGb.Value} GB";

            Process currentProcess = Process.GetCurrentProcess();
            // 1048576 is bytes per MiB, and integer division truncates: a working set of 1572864
            // bytes shows as 1 MB.
            string usedMemory = $"{currentProcess.WorkingSet64 / 1048576L} MB";
            report.Event.Metadata["UsedWorkingSet"] = usedMemory;
        }
        catch (System.Exception ex)
        {
            _logger.LogWarning(ex, "Failed retrieving resources.");
        }
    }

    private static ulong RetrievePhysicalMemoryInGb()
    {
        ulong physicalMemoryInBytes = 0;

        using var searcher = new ManagementObjectSearcher("SELECT TotalPhysicalMemory FROM Win32_ComputerSystem");
        foreach (ManagementBaseObject memoryBaseObject in searcher.Get())
        {
            // Integer division by 2^30 truncates, so 17,000,000,000 bytes gives 15 GB. If the
            // query returns several rows the last one wins; if it returns none, the result is 0.
            physicalMemoryInBytes = (ulong)memoryBaseObject["TotalPhysicalMemory"] / 1073741824UL;
        }

        return physicalMemoryInBytes;
    }
}
