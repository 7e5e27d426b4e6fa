/*
 * Message carrying a LockerSource value; its Source has a public setter, so a handler can change
 * it.
 */
using EvriLix.Data.Enums;

namespace EvriLix.Shell.Messages
{
    public class LockerInitializedFromSourceMessage
    {
        public LockerSource Source { get; set; }

        public LockerInitializedFromSourceMessage(LockerSource source)
        {
            Source = source;
        }
    }
}
