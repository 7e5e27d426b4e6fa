/*
 * A value type that wraps one public UserKeyPair field.
 */
namespace EvriLix.Shared.Data;

public struct SuccessWithIdentity
{
  public UserKeyPair KeyPair;
}
