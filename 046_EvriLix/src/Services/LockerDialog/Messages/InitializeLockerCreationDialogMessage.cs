/*
 * Carries the source and optional group used to set up a locker creation dialog; Group falls back
 * to LockerGroup.None when the caller omits it.
 */
using EvriLix.Data.Enums;
using EvriLix.UIControls.Enums;

namespace EvriLix.Services.LockerDialog.Messages
{
    public class InitializeLockerCreationDialogMessage
    {
        public LockerSource Source;
        public LockerGroup Group;

        public InitializeLockerCreationDialogMessage(LockerSource source, LockerGroup group = LockerGroup.None)
        {
            Source = source;
            Group = group;
        }
    }
}
