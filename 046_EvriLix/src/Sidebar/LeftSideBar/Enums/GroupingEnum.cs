/*
 * Sidebar grouping modes whose Display names give their labels; None is shown as "My Lockers".
 */
using System.ComponentModel.DataAnnotations;

namespace EvriLix.Sidebar.LeftSideBar.Enums
{
    public enum GroupingEnum
    {
        [Display(Name = "My Lockers")]
        None,

        [Display(Name = "On this PC")]
        OnThisPc,

        [Display(Name = "EvriLix Cloud")]
        EvriLixCloud,
    }
}
