/*
 * Shared file-system strings: the long-path prefix, a checksum label prefix, and the name prefixes
 * and extensions that mark temporary files.
 */
namespace EvriLix.Shared;

public static class FileSystemConstants
{
    public const string LONG_PATH_PREFIX = @"\\?\";
    public const string CHECKSUM_PREFIX = "SHA1:";

    public static readonly string[] TmpFilesPrefixes = { "~", ".~" };
    public static readonly string[] TmpFilesExtensions = { ".tmp" };
}
