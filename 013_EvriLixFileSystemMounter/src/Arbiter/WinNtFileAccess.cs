namespace EvriLix.FileSystem.Mounter.Arbiter
{
    /// <summary>
    /// Only the file-specific access bits are listed, so generic and standard rights are not
    /// decoded.
    /// </summary>
    public enum WinNtFileAccess
    {
        /// <summary>
        /// For a directory, the right to list the contents of the directory.
        /// </summary>
        FILE_READ_DATA = 0x0000_0001,

        /// <summary>
        /// For a directory, the right to create a file in the directory.
        /// </summary>
        FILE_WRITE_DATA = 0x0000_0002,

        /// <summary>
        /// For a directory, the right to create a subdirectory.
        /// </summary>
        FILE_APPEND_DATA = 0x0000_0004,

        /// <summary>
        /// The right to read extended attributes.
        /// </summary>
        FILE_READ_EA = 0x0000_0008,

        /// <summary>
        /// The right to write extended attributes.
        /// </summary>
        FILE_WRITE_EA = 0x0000_0010,

        /// <summary>
        /// For a native code file, the right to execute the file. This access right given to scripts may cause the script to be executable, depending on the script interpreter.
        /// </summary>
        FILE_EXECUTE = 0x0000_0020,

        /// <summary>
        /// For a directory, the right to delete a directory and all
        /// the files it contains, including read-only files.
        /// </summary>
        FILE_DELETE_CHILD = 0x0000_0040,

        /// <summary>
        /// The right to read file attributes.
        /// </summary>
        FILE_READ_ATTRIBUTES = 0x0000_0080,

        /// <summary>
        /// The right to write file attributes.
        /// </summary>
        FILE_WRITE_ATTRIBUTES = 0x0000_0100,
    }
}
