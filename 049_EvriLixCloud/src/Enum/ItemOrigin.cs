/*
 * Two origins an item can have: Default, the zero value, or Migration.
 */
namespace EvriLix.Cloud.Enum
{
    public enum ItemOrigin
    {
        Default,
        Migration
    }
}
