/*
 * Lists eleven file extension categories, each tagged with a lowercase Description string that
 * matches its name.
 */
using System.ComponentModel;

namespace EvriLix.Core.Settings
{
    /// <summary>
    /// Members have no explicit values, so they number from 0 in the order written, Audio 0 through
    /// Technology 10; reordering them changes their integer values.
    /// </summary>
    public enum ExtensionCategory
    {
        [Description("audio")]
        Audio,
        [Description("image")]
        Image,
        [Description("document")]
        Document,
        [Description("video")]
        Video,
        [Description("executable")]
        Executable,
        [Description("financial")]
        Financial,
        [Description("scientific")]
        Scientific,
        [Description("database")]
        Database,
        [Description("security")]
        Security,
        [Description("compressed")]
        Compressed,
        [Description("technology")]
        Technology
    }
}
