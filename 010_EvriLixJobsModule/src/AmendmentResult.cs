/*
 * Carries the outcome of amending file operation requests: requests to run at once, and
 * job-request pairs held back for later.
 */
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule;

public class AmendmentResult
{
    public required IEnumerable<FileOperationRequest> ImmediateRun { get; init; }

    public required IEnumerable<(Job job, FileOperationRequest req)> PostponedRun { get; init; }

    public static AmendmentResult Empty() =>
        new()
        {
            ImmediateRun = [],
            PostponedRun = []
        };
}
