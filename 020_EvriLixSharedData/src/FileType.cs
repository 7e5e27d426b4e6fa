/*
 * Broad file categories with implicit values 0 to 11, so inserting a member renumbers the ones
 * after it.
 */
namespace EvriLix.Shared.Data
{
    public enum FileType
    {
        Audio,
        Compressed,
        Database,
        Document,
        Executable,
        Financial,
        Image,
        Scientific,
        Security,
        Technology,
        Video,
        Other
    }
}
