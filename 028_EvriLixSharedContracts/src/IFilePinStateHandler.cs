namespace EvriLix.Shared.Contracts;

/// <summary>
/// Keeps the pin state of the files under the sync root in step with their attributes while it lives;
/// disposing it stops that.
/// </summary>
public interface IFilePinStateHandler : IDisposable
{
}
