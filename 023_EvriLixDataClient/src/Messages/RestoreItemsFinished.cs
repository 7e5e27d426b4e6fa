/*
 * Reports a Success flag plus an array of failed file ids.
 */
namespace EvriLix.Data.Client.Messages
{
    using System;

    public class RestoreItemsFinished
    {
        public bool Success { get; set; }

        public Guid[] FailedFilesIds { get; set; }
    }
}
