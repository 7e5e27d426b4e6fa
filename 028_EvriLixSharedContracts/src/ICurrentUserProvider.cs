using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

/// <summary>
/// Simple provider so the current <see cref="User"/> instance could be injected in constructors
/// instead of an interfaces that provide a lot of other unnecessary functions.
/// </summary>
public interface ICurrentUserProvider
{
    User? User { get; }
}
