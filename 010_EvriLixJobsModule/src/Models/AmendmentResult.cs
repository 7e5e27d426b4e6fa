/*
 * Carries a handler's verdict on one request: requests to run now, and requests held until their
 * paired job completes; Empty gives neither.
 */
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Data;
using System.Collections.Generic;

namespace EvriLix.JobsModule.Models;

public class AmendmentResult
{
    public required IEnumerable<FileOperationRequest> ImmediateRun { get; init; }
    public required IEnumerable<(Job, FileOperationRequest)> PostponedRun { get; init; }

    public static AmendmentResult Empty() => new()
    {
        ImmediateRun = [],
        PostponedRun = [],
    };
}
