/*
 * A message that carries the shared users of the current container; the list reference is stored
 * as it was passed in.
 */
using System.Collections.Generic;

namespace EvriLix.Application.Messages
{
    public class CurrentContainerShareListMessage
    {
        public List<string> SharedUsers { get; }

        public CurrentContainerShareListMessage(List<string> sharedUsers)
        {
            this.SharedUsers = sharedUsers;
        }
    }
}
