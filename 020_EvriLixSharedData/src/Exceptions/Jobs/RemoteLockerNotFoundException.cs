namespace EvriLix.Shared.Data.Exceptions.Jobs;

/// <summary>
/// Thrown when periodic sync cannot find a Shared Locker remotely.
/// </summary>
public class RemoteLockerNotFoundException(Guid lockerId) : Exception($"The locker '{lockerId}' was not found on the remote.");
