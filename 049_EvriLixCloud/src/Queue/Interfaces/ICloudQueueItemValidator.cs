/*
 * Contract that decides whether a single QueueItem is valid, as a boolean.
 */
using System.Collections.Generic;
using EvriLix.Cloud.Models;

namespace EvriLix.Cloud.Queue.Interfaces
{
    public interface ICloudQueueItemValidator
    {
        bool IsValid(QueueItem item);
    }
}
