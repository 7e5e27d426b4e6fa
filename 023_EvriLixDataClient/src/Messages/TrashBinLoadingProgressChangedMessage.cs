/*
 * A Completed flag plus nullable progress, size and last-modified values, each possibly unset.
 */
using System;

namespace EvriLix.Data.Client.Messages
{
    public class TrashBinLoadingProgressChangedMessage
    {
        public bool Completed { get; set; }

        public double? Progress { get; set; }

        public long? SizeInBytes { get; set; }

        public DateTime? LastModified { get; set; }
    }
}
