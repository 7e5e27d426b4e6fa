/*
 * Holds one progress report for a locker's cloud transfer: the current file, its own and the
 * overall progress, a status and an offloaded flag, all fixed at construction. A static table,
 * built once from the CloudProgressStatus enum, maps status strings to enum values.
 */
using System;
using System.Collections.Generic;
using EvriLix.Core.Contracts;
using EvriLix.Core.Enums;
using EvriLix.Core.Extensions;
using EvriLix.Data.Lockers;

namespace EvriLix.Cloud.EventArguments {
    public class NLCloudProgressEventArgs : EventArgs, ICloudProgress {
        static readonly Dictionary<string, CloudProgressStatus> LUT =
            EnumExtensions.MakeEnumLUT<CloudProgressStatus>();

        public Locker Locker { get; }
        public string File { get; }
        public double FileProgress { get; }
        public double TotalProgress { get; }
        public CloudProgressStatus Status { get; }
        public bool IsOffloaded { get; }

        public NLCloudProgressEventArgs(Locker locker, string file, double fileProgress, double totalProgress,
            CloudProgressStatus status, bool isOffloaded) {
            Locker = locker;
            File = file;
            FileProgress = fileProgress;
            TotalProgress = totalProgress;
            Status = status;
            IsOffloaded = isOffloaded;
        }

        /// <summary>
        /// A string that is not in the table yields Undefined rather than a lookup exception.
        /// </summary>
        static CloudProgressStatus StatusFromString(string status) {
            return LUT.ContainsKey(status) ? LUT[status] : CloudProgressStatus.Undefined;
        }
    }
}
