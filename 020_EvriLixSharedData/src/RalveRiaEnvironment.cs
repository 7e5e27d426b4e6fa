/*
 * Three environments numbered 0 to 2, so Staging is the default value.
 */
namespace EvriLix.Shared.Data;

public enum RalveRiaEnvironment
{
  Staging,
  Production,
  Local
}
