/*
 * Locker format version numbers 1 to 3, used in locker migration.
 */
namespace EvriLix.Data.Defaults
{
    public static class MigrationConstants
    {
        public const int V1_LOCKER_VERSION = 1;
        public const int V2_LOCKER_VERSION = 2;
        public const int V3_LOCKER_VERSION = 3;
    }
}
