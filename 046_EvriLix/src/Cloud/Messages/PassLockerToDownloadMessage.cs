/*
 * Message pairing a locker with a list of simplified cloud file records, both held in public
 * mutable fields set by the constructor.
 */
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;
using System.Collections.Generic;

namespace EvriLix.Cloud.Messages
{
    public class PassLockerToDownloadMessage
    {
        public Locker Locker;

        public List<SimplifiedNLCloudFile> Files;

        public PassLockerToDownloadMessage(Locker locker, List<SimplifiedNLCloudFile> files)
        {
            Locker = locker;
            Files = files;
        }
    }
}
