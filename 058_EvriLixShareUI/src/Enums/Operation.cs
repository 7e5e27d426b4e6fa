/*
 * Locker operations tagged with the ACL roles allowed to perform each; editors may edit files and
 * handle user access, other operations are owner-only.
 */
using EvriLix.Data.Enums;
using EvriLix.ShareUI.Attributes;

namespace EvriLix.ShareUI.Enums
{
    public enum Operation
    {
        [Permissions(AclEnum.owner, AclEnum.editor)]
        EditAddDeleteFiles,

        [Permissions(AclEnum.owner, AclEnum.editor)]
        HandleUserAccess,

        [Permissions(AclEnum.owner)]
        HandleOwnerAccess,

        [Permissions(AclEnum.owner)]
        RenameLocker,

        [Permissions(AclEnum.owner)]
        DeleteLocker
    }
}
