/*
 * Message types for clipboard and move/copy actions. FileMoveCopyCompleteMessage copies the target
 * locker names into a new list, so later changes to the caller's sequence don't reach receivers,
 * and a null sequence makes the constructor throw. FireRenameAfterRefreshMessage pairs a target
 * locker id with a path.
 */
using System;
using System.Collections.Generic;

namespace EvriLix.FileExplorer.Messages
{
    public class ClipboardContentChangedMessage {
        public bool CanPaste { get; set; }

        public ClipboardContentChangedMessage(bool canPaste) {
            CanPaste = canPaste;
        }
    }

    public class ClipboardCopyActionMessage
    {
    }
    
    public class FileMoveCopyCompleteMessage
    {
        public IList<string> TargetLockers { get; }

        public FileMoveCopyCompleteMessage(IEnumerable<string> targetLockers)
        {
            TargetLockers = new List<string>(targetLockers);
        }
    }

    public class ClipboardCutActionMessage 
    {
    }

    public class ClipboardPasteActionMessage
    {
    }

    public class FireRenameAfterRefreshMessage
    {
        public Guid TargetLockerID { get; }
        
        public string Path { get; set; }

        public FireRenameAfterRefreshMessage(Guid targetLockerID, string path)
        {
            TargetLockerID = targetLockerID;
            Path = path;
        }
    }
    
    public class OperationVolumeDoesNotExistMessage
    {
    }

}
