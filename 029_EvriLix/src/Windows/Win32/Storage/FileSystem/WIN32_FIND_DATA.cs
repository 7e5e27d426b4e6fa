namespace Windows.Win32.Storage.FileSystem;

[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
public struct WIN32_FIND_DATAA
{
    public uint dwFileAttributes;

    public global::System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;

    public global::System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;

    public global::System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;

    /// <summary>
    /// The 64-bit size is split across two fields. Combine them as ((ulong)nFileSizeHigh &lt;&lt;
    /// 32) | nFileSizeLow; for example, high 1 and low 0 give 4294967296 bytes.
    /// </summary>
    public uint nFileSizeHigh;
    public uint nFileSizeLow;

    /// <remarks>
    /// This field is reserved for operating system use.
    /// </remarks>
    public uint dwReserved0;

    /// <remarks>
    /// This field is reserved for operating system use.
    /// </remarks>
    public uint dwReserved1;
    /// <summary>
    /// These are fixed inline buffers of 260 and 14 units holding null-terminated names. The A form
    /// stores ANSI bytes and the W form stores UTF-16 chars.
    /// </summary>
    public global::Windows.Win32.Foundation.__CHAR_260 cFileName;
    public global::Windows.Win32.Foundation.__CHAR_14 cAlternateFileName;
}

[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
public struct WIN32_FIND_DATAW
{
    public uint dwFileAttributes;

    public global::System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;

    public global::System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;

    public global::System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;

    public uint nFileSizeHigh;
    public uint nFileSizeLow;

    /// <remarks>
    /// This field is reserved for operating system use.
    /// </remarks>
    public uint dwReserved0;

    /// <remarks>
    /// This field is reserved for operating system use.
    /// </remarks>
    public uint dwReserved1;
    public __char_260 cFileName;
    public __char_14 cAlternateFileName;
}
