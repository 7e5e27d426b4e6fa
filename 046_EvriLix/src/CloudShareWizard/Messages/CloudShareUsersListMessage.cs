/*
 * Carries a sequence of shared user strings, which stays settable after construction, unlike the
 * exported list message.
 */
using System.Collections.Generic;

namespace EvriLix.CloudShareWizard.Messages
{
    public class CloudShareUsersListMessage
    {
        public IEnumerable<string> SharedUsers { get; set; }

        public CloudShareUsersListMessage(IEnumerable<string> sharedUsers)
        {
            SharedUsers = sharedUsers;
        }
    }
}
