// Stand-in for AtomicFileTarget of the NLog.Targets.AtomicFile package (not served): NLog's own
// FileTarget does the writing; ConcurrentWrites is kept as the setting that callers set.
namespace NLog.Targets;

[Target("AtomicFile")]
public class AtomicFileTarget : FileTarget
{
    /// <summary>
    /// Kept as set; the stand-in writes as FileTarget does, without the package's atomic appends.
    /// </summary>
    public bool ConcurrentWrites { get; set; }
}
