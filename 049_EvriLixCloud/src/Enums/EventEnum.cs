/*
 * Event kinds, each tagged with a PriorityAttribute that gives its ItemPriority.
 */
using EvriLix.Cloud.Attributes;
using EvriLix.Cloud.Queue.Enums;

namespace EvriLix.Cloud.Enums
{
    public enum EventEnum
    {
        /// <summary>
        /// None is the only member at ItemPriority.None. Create, Delete, DeleteLocker, Rename and
        /// FixChecksum are High; Convert, Onload, MigrateLegacyLocker and Offload are Moderate; the
        /// four sync and download kinds are Low. No member uses Immediate.
        /// </summary>
        [Priority(Priority = ItemPriority.None)] None,
        [Priority(Priority = ItemPriority.High)] Create,
        [Priority(Priority = ItemPriority.High)] Delete,
        [Priority(Priority = ItemPriority.High)] DeleteLocker,
        [Priority(Priority = ItemPriority.High)] Rename,
        [Priority(Priority = ItemPriority.High)] FixChecksum,
        [Priority(Priority = ItemPriority.Moderate)] Convert,
        [Priority(Priority = ItemPriority.Moderate)] Onload,
        [Priority(Priority = ItemPriority.Moderate)] MigrateLegacyLocker,
        [Priority(Priority = ItemPriority.Moderate)] Offload,
        [Priority(Priority = ItemPriority.Low)] ForceDownload,
        [Priority(Priority = ItemPriority.Low)] Sync,
        [Priority(Priority = ItemPriority.Low)] RevertReadOnly,
        [Priority(Priority = ItemPriority.Low)] SyncWithOffload,
    }
}
