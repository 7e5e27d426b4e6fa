/*
 * Memberless record, so any two instances of it compare equal.
 */
namespace EvriLix.Shared.Data;

public record InviteUsersResult {
}
