/*
 * The cloud backend to target: Production, which is value 0 and the default, or Staging.
 */
namespace EvriLix.Data.Enums
{
    public enum CloudBackendType
    {
        Production,
        Staging
    }
}
