/*
 * Lists the groups a locker can be shown under, each with a user-facing label from its Display
 * attribute.
 */
using System.ComponentModel.DataAnnotations;

namespace EvriLix.UIControls.Enums
{
    public enum LockerGroup
    {
        [Display(Name = "My Lockers")]
        None,
        [Display(Name = "On this PC")]
        OnThisPc,
        [Display(Name = "EvriLix Cloud")]
        EvriLixCloud
    }
}
