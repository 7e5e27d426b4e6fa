/*
 * Lists item view modes. MediumIcons is 0, so it is the default.
 */
namespace EvriLix.Data.Enums {

    public enum ViewEnum {
        MediumIcons = 0,
        SmallIcons,
        LargeIcons,
        List,
    }
}
