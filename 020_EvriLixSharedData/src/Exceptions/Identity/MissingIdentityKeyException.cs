/*
 * Exception whose message embeds the identity id given to the constructor.
 */
namespace EvriLix.Shared.Data.Exceptions.Identity;

public class MissingIdentityKeyException(Guid identityId)
    : Exception($"Identity key is missing. Identity id: {identityId}");
