using System;
using System.Threading.Tasks;
using EvriLix.Cloud.Enum;
using EvriLix.Cloud.NLSync;
using EvriLix.Cloud.Queue.Enums;
using EvriLix.Data.Lockers;
using Functional = EvriLix.Core.Functional;

namespace EvriLix.Cloud.Models
{
    /// <summary>
    /// One unit of work in the cloud queue; Action is run with the item itself as its argument.
    /// </summary>
    public class QueueItem
    {
        // To be removed when fully migrated to ralveria handler
        [Obsolete("To be removed when fully migrated to ralveria handler")]
        public Locker Item { get; set; }
        public Enums.EventEnum Type { get; set; }
        public Guid TargetLockerID { get; set; }
        public Func<QueueItem, Task> Action { get; set; }
        public ItemOrigin Origin { get; set; }
        /// <summary>
        /// The caller's callback of a locker event, told when the item is dropped unrun.
        /// </summary>
        public Action<Functional.Result<Locker>> Callback { get; set; }
        /// <summary>
        /// Defaults to None unless the producer sets a priority.
        /// </summary>
        public ItemPriority Priority { get; set; } = ItemPriority.None;
        /// <summary>
        /// Local time, captured when the item is built, not when it is queued or run.
        /// </summary>
        public DateTime CreatedDate { get; set; } = DateTime.Now;
    }
}
