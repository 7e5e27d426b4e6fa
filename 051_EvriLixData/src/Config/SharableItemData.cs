/*
 * Carries one share of an item: the receiver, share status, Acls values, share type, and the item,
 * folder and identity key ids.
 */
using EvriLix.Data.Enums;
using EvriLix.Data.Models;

namespace EvriLix.Data.Config
{
    public class SharableItemData
    {
        public string ShareReceiver { get; set; }

        public ItemShareStatus Status { get; set; }

        public AclEnum[] Acls { get; set; }

        public ShareType Type { get; set; }

        public System.Guid ItemId { get; set; }

        public System.Guid FolderId { get; set; }

        public System.Guid IdentityKeyId { get; set; }
    }
}
