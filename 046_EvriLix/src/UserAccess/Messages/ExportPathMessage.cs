/*
 * Carries the locker to manage access for; null means the current container.
 */
using EvriLix.Data.Contracts;
namespace EvriLix.UserAccess.Messages
{
    using EvriLix.Core.Contracts;

    public class ExportPathMessage
    {
        public ILockerContainer Locker { get; set; }

        public ExportPathMessage(ILockerContainer locker)
        {
            Locker = locker;
        }
    }
}
