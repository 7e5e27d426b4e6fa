/*
 * Tells whether two notification items describe the same update.
 */
using System;
using EvriLix.Data.Config;

namespace EvriLix.Data.Helpers
{
    public static class NotificationItemHelper
    {
        public static bool ItemsMatch(NotificationItem existing, NotificationItem arrived)
        {
            // Both UpdatedAt values must be set; UTC times less than one second apart count as
            // equal, so 0.8 s apart matches.
            return Math.Abs((existing.UpdatedAt.Value.ToUniversalTime() - arrived.UpdatedAt.Value.ToUniversalTime()).TotalSeconds) < 1 &&
                   existing.ItemId == arrived.ItemId &&
                   existing.Email == arrived.Email;
        }
    }
}
