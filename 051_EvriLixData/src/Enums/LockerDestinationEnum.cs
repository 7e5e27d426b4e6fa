/*
 * Lists where a locker can go: Cloud is 0, Local 1, Ask 2.
 */
namespace EvriLix.Data.Enums {
    public enum LockerDestinationEnum {
        Cloud,
        Local,
        Ask
    }
}
