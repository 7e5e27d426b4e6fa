/*
 * Names an index entry's kind, and Folder is an alias with the same value as Directory.
 */
namespace EvriLix.Data.FileIndex
{
    public enum IndexItemType
    {
        File = 0,
        Directory = 1,
        Folder = Directory
    }
}
