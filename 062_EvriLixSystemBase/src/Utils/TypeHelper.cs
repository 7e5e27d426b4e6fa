using System.Runtime.InteropServices;
using EvriLix.SystemBase.WinApi;
using EvriLix.SystemBase.WinApi.Data;

namespace EvriLix.SystemBase.Utils
{
    /// <summary>
    /// The type name that Windows shows for an item ("PDF Document", "File folder"), asked of the
    /// shell by the name alone, so the item need not exist on disk.
    /// </summary>
    public static class TypeHelper
    {
        private const uint FILE_ATTRIBUTE_DIRECTORY = 0x10;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x80;
        private const uint SHGFI_TYPENAME = 0x400;
        private const uint SHGFI_USEFILEATTRIBUTES = 0x10;

        public static string GetFileType(string path) => GetTypeName(path, FILE_ATTRIBUTE_NORMAL);

        public static string GetFolderType(string path) => GetTypeName(path, FILE_ATTRIBUTE_DIRECTORY);

        private static string GetTypeName(string path, uint attributes)
        {
            var info = new Shfileinfo();
            Shell32.SHGetFileInfo(path, attributes, ref info, (uint)Marshal.SizeOf(info), SHGFI_TYPENAME | SHGFI_USEFILEATTRIBUTES);
            return info.SzTypeName;
        }
    }
}
