namespace EvriLix.Shared.Data.Exceptions.RalveRia;

/// <summary>
/// When the operation is cancelled because what is being written on the disk changed during the operation and so the data we will write is outdated.
/// For example: in Windows when we receive "Hydration" request we fetch server data, parse it and then write it on the disk. But if
/// during the process the user changed the file we will receive that kind of exception.
/// NOTE: since it is created from <see cref="PlatformException"/> then we explicitly set <see cref="PlatformException.IsCancellation"/>
/// to ensure that the constructor won't parse the message prefix.
/// </summary>
public class UsnMismatchPlatformException(string message) : PlatformException($"{CANCELLED_PREFIX}{message}", true);
