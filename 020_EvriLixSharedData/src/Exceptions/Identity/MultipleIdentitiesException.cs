/*
 * The message joins every passed identity id with a comma and a space.
 */
namespace EvriLix.Shared.Data.Exceptions.Identity;

public class MultipleIdentitiesException(Guid[] identityIds)
    : Exception($"User has multiple identities, identity ids: {string.Join(", ", identityIds)}");
