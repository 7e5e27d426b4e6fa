using System.ComponentModel.DataAnnotations;

namespace EvriLix.Data.Enums {
    /// <summary>
    /// Values start at 2 and skip none after; only creation sources carry Display names.
    /// </summary>
    public enum LockerSource {
        [Display(Name = "createFromOnboarding")] 
        CreatedFromOnboarding = 2,
        OpenedFromExplorer = 3,
        [Display(Name = "createFromMenu")] 
        CreatedFromMenu = 4,
        Undefined = 5,
        [Display(Name = "createFromEmptyState")] 
        CreatedFromEmptyState = 6,
        [Display(Name = "createFromLeftSidebar")] 
        CreatedFromLeftSidebar = 7,
        [Display(Name = "createFromShortcut")] 
        CreatedFromShortcut = 8,
        OpenedFromLeftSidebar = 9,
        ConvertToLocker = 10,
        LockerUnavailable = 11,
        SystrayMenu = 12,
        AutoOpen = 13,
        Switched = 14,
        Other = 15,
        DirectAccess = 16,
        MigrationIntro = 17,

        // The name that 046's side-bar menu passes for a locker created from the left side bar.
        LeftSideBar = CreatedFromLeftSidebar,
        Sidebar = CreatedFromLeftSidebar,
        // The mounter opens the next locker when the active one is closed: a switch.
        Mounter = Switched,
        // 046's names: a locker chosen in the left side bar, one converted to a locker, and lockers dropped
        // on the side bar (an own value).
        SidebarSelection = OpenedFromLeftSidebar,
        Convert = ConvertToLocker,
        Drop = MigrationIntro + 1,
        // 046's LockerInitializer: a locker chosen through the open-locker menu, and one opened on promotion
        // from an older version (own values).
        Menu = Drop + 1,
        OlderVersionPromotion = Menu + 1,
        // 016's locker events (another version): a locker converted from a local container, and the locker
        // that is already open (an own value).
        LocalContainerConvert = ConvertToLocker,
        ActiveLocker = OlderVersionPromotion + 1
    }
}
