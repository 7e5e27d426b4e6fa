/*
 * Message that carries the Guid of one file, set once in the constructor.
 */
using System;

namespace EvriLix.ShareUI.Messages;

public class FileShareUrlInvalidatedMessage
{
    public FileShareUrlInvalidatedMessage(Guid fileId)
    {
        FileId = fileId;
    }

    public Guid FileId { get; private set; }
}
