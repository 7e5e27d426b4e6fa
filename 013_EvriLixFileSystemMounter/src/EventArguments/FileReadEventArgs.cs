/*
 * Event data for FileRead: the file's full path, the number of bytes requested and the starting
 * offset, all taken before the read is carried out.
 */
using System;

namespace EvriLix.FileSystem.Mounter.EventArguments
{
    public class FileReadEventArgs : EventArgs
    {
        public string FileName { get; }
        public uint NumberOfBytesToRead { get; }
        public long Offset { get; }

        public FileReadEventArgs(string fileName, uint numberOfBytesToRead, long offset)
        {
            FileName = fileName;
            NumberOfBytesToRead = numberOfBytesToRead;
            Offset = offset;
        }
    }
}
