/*
 * Abstract record base: subclasses supply the queue time, operation name and an optional Guid
 * dependency.
 */
namespace EvriLix.Shared.Data;

public abstract record QueuedOperationInfo {
    public abstract DateTimeOffset QueuedAt {
        get;
    }

    public abstract string OperationName {
        get;
    }

    public abstract Guid? DependsOn {
        get;
    }
}
