/*
 * Two protection levels; Secret is 0 and so the default value.
 */
namespace EvriLix.Shared.Data;

public enum Protection
{
  Secret,
  SecretAndPassword
}
