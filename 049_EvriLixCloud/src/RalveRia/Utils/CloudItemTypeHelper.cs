/*
 * Translates a native file type to the app's cloud item type.
 */
using ralveria_bridge;

using System;

namespace EvriLix.Cloud.RalveRia.Utils
{
    internal static class CloudItemTypeHelper
    {
        public static EvriLix.Data.Enums.CloudItemType GetItemType(FileType fileType)
        {
            switch (fileType)
            {
                // EncryptedFile and Unknown both become Locker, while Folder and RegularFile
                // become Unknown; any other value throws ArgumentOutOfRangeException naming
                // fileType.
                case FileType.EncryptedFile:
                case FileType.Unknown:
                    return EvriLix.Data.Enums.CloudItemType.Locker;
                case FileType.Folder:
                case FileType.RegularFile:
                    return EvriLix.Data.Enums.CloudItemType.Unknown;
                default:
                    throw new ArgumentOutOfRangeException(nameof(fileType), fileType, null);
            }
        }
    }
}
