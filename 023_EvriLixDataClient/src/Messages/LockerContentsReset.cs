/*
 * Message carrying a settable array of IndexFile entries, null unless set.
 */
namespace EvriLix.Data.Client.Messages;

using Data.FileIndex;

public class LockerContentsReset
{
    public IndexFile[] Contents { get; set; }
}
