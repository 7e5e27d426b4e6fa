/*
 * Lists actions on a shared vault item. Each has a lowercase, hyphenated Display name, such as
 * change-owner for ChangeOwner.
 */
using System.ComponentModel.DataAnnotations;

namespace EvriLix.Data.Enums {

    public enum VaultItemShareActionsEnum {
        [Display(Name = "accept")]
        Accept,

        [Display(Name = "reject")]
        Reject,

        [Display(Name = "change-owner")]
        ChangeOwner,

        [Display(Name = "remove")]
        Remove,

        [Display(Name = "remove-all")]
        RemoveAll,
    }
}
