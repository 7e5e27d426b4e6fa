/*
 * Lists sort directions, with None as the default value, 0.
 */
namespace EvriLix.Data.Enums {

    public enum SortingEnum {
        None,
        Ascending,
        Descending
    }
}
