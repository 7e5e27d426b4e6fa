/*
 * Empty message signalling that a locker migration has begun; it carries no data.
 */
namespace EvriLix.Data.Client.Messages
{
    public class LockerMigrationStartedMessage
    {
    }
}
