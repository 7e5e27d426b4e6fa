using System;

using EvriLix.Core.Contracts;
using EvriLix.Data.Contracts;

namespace EvriLix.Core.Models
{
    /// <summary>
    /// Holds the result of finding the locker (container) which belongs to the file cloud operation.
    /// </summary>
    public class CloudOperationMountResponse
    {
        public CloudOperationMountResponse(ILockerContainer locker, IFileCloudOperation operation, bool isLockerActive)
        {
            Locker = locker;
            Operation = operation;
            IsLockerActive = isLockerActive;
            // Records local time of creation, not of any mount.
            ActivationTime = DateTime.Now;
        }

        public ILockerContainer Locker { get; set; }

        public IFileCloudOperation Operation { get; set; }

        public bool IsLockerActive { get; set; }

        public DateTime ActivationTime { get; set; }
    }
}
