using EvriLix.Shared.Data;

namespace EvriLix.JobsModule;

internal partial class JobsReadWriter<TJob>
{
    /// <summary>An entry has identity when it names its file or its node; entries without it match by path.</summary>
    private static bool HasIdentity(JobInfo job) => job.FileId is not null || job.NodeId is not null;
}
