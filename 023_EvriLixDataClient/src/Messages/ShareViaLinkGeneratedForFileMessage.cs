/*
 * Pairs a file id with its ShareFileViaLinkData. Both have private setters, so the values set by
 * the constructor cannot be changed from outside.
 */
namespace EvriLix.Data.Client.Messages
{
    using System;

    using Data.Models;

    public class ShareViaLinkGeneratedForFileMessage
    {
        public ShareViaLinkGeneratedForFileMessage(Guid fileId, ShareFileViaLinkData shareFileViaLink)
        {
            this.FileId = fileId;
            this.ShareFileViaLinkData = shareFileViaLink;
        }

        public Guid FileId { get; private set; }

        public ShareFileViaLinkData ShareFileViaLinkData { get; private set; }
    }
}
