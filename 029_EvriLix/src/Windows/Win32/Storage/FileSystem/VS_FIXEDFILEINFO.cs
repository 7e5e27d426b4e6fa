/*
 * Mirrors the fixed version-resource block as a run of uint fields in a fixed order, with versions
 * and the date split into MS and LS halves. File type and subtype are stored as private uints and
 * exposed through enum-typed properties.
 */
namespace Windows.Win32.Storage.FileSystem
{
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public struct VS_FIXEDFILEINFO
    {
        public uint dwSignature;

        public uint dwStrucVersion;

        public uint dwFileVersionMS;

        public uint dwFileVersionLS;

        public uint dwProductVersionMS;

        public uint dwProductVersionLS;

        public uint dwFileFlagsMask;

        public VS_FIXEDFILEINFO_FILE_FLAGS dwFileFlags;

        public VS_FIXEDFILEINFO_FILE_OS dwFileOS;

        /// <summary>
        /// Kept as raw uint storage; the properties below hold no data, so they do not change the
        /// struct layout.
        /// </summary>
        private uint _dwFileType;

        private uint _dwFileSubtype;

        public uint dwFileDateMS;

        public uint dwFileDateLS;

        public VS_FIXEDFILEINFO_FILE_TYPE dwFileType
        {
            readonly get => (VS_FIXEDFILEINFO_FILE_TYPE)_dwFileType;
            // unchecked stores any enum value bit-for-bit as a uint without an overflow check.
            set => _dwFileType = unchecked((uint)value);
        }

        public VS_FIXEDFILEINFO_FILE_SUBTYPE dwFileSubtype
        {
            readonly get => (VS_FIXEDFILEINFO_FILE_SUBTYPE)_dwFileSubtype;
            set => _dwFileSubtype = unchecked((uint)value);
        }
    }
}
