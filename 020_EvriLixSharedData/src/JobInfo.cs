/*
 * Base for job records. Each subclass fixes Type, and the shared fields hold id, creation time,
 * path, status, failure, and optional file and node ids.
 */
namespace EvriLix.Shared.Data;

public abstract class JobInfo : IEquatable<JobInfo>
{
    public abstract JobType Type { get; }

    public required Guid Id { get; init; }
    public required DateTime CreationTime { get; init; }
    public required string Path { get; init; }
    public required JobStatus Status { get; init; }
    public required Exception Failure { get; init; }
    public FileId? FileId { get; init; }
    public Guid? NodeId { get; init; }

    public bool Equals(JobInfo? other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        // Only Id and Status count, so two instances of one job that differ in path or failure
        // still compare equal. GetHashCode combines the same two fields.
        return Id.Equals(other.Id)
               && Status == other.Status;
    }

    public override bool Equals(object? obj)
    {
        if (obj is null)
        {
            return false;
        }

        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        // The object overload also requires the exact same runtime type before it calls the typed
        // Equals.
        if (obj.GetType() != GetType())
        {
            return false;
        }

        return Equals((JobInfo)obj);
    }

    public override int GetHashCode() => HashCode.Combine(Id, Status);

}
