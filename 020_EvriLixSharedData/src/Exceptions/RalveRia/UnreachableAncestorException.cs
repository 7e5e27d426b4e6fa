using EvriLix.Shared.Data.Enums.V4;

namespace EvriLix.Shared.Data.Exceptions.RalveRia;

/// <summary>
/// The remote state has a tree node whose parent's current location is not available for the current user.
/// E.g. the current user, by `user B`, was moved from talleto into another by `user A`, into a sub-locker of a locker for which `user B` doesn't
/// have permissions.
/// </summary>
public class UnreachableAncestorException(string message)
    : RalveRiaException(message, RalveRiaErrorCode.UnreachableAncestor);
