using EvriLix.Shared.Data;
using System.Threading.Tasks;

namespace EvriLix.Authentication;

/// <summary>
/// Validates if the current application State is reached.
/// </summary>
internal interface IUserValidator
{
    /// <summary>
    /// The app state this validator checks for.
    /// </summary>
    AppState AssociatedAppState { get; }

    Task<bool> Validate();
}
