/*
 * Message holding a list of shared user strings, stored exactly as passed to the constructor.
 */
using System.Collections.Generic;

namespace EvriLix.Application.Messages
{
    public class ExportedContainerShareListMessage
    {
        public List<string> SharedUsers { get; }

        public ExportedContainerShareListMessage(List<string> sharedUsers)
        {
            SharedUsers = sharedUsers;
        }
    }
}
