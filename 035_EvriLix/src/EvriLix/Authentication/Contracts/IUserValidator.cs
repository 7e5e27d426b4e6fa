/*
 * An asynchronous user check, paired with the app state it is associated with.
 */
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Enums;

namespace EvriLix.Authentication.Contracts;

internal interface IUserValidator
{
    Task<bool> Validate();

    AppState AssociatedAppState { get; }
}
