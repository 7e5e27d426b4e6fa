using System;

namespace EvriLix.FileSystem.Mounter.EventArguments
{
    /// <summary>
    /// Event data for FileWrite: the file's full path, the number of bytes to write and the
    /// starting offset, all taken before the write is carried out.
    /// </summary>
    public class FileWriteEventArgs : EventArgs
    {
        public string FileName { get; }
        public uint NumberOfBytesToWrite { get; }
        public long Offset { get; }

        public FileWriteEventArgs(string fileName, uint numberOfBytesToWrite, long offset)
        {
            FileName = fileName;
            NumberOfBytesToWrite = numberOfBytesToWrite;
            Offset = offset;
        }
    }
}
