namespace EvriLix.JobsModule;

/// <summary>
/// How well uploads have been going, from worst to best; ConnectionScoreManager keeps one score per bucket, indexed by
/// these values.
/// </summary>
internal enum ConnectionBucket
{
    Unstable,
    Weak,
    Good,
    Strong
}
