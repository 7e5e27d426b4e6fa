/*
 * Defines five icon constants with distinct consecutive values from 101 to 105, fixed at compile
 * time.
 */
namespace EvriLix.Resources;

public static class ResourceConstants {
    public const int SHARED_ITEM_ICON = 101;
    public const int TRAY_ICON = 102;
    public const int VIEW_ONLY_ICON = 103;
    public const int SHARED_FOLDER_EXPLORER_ICON = 104;
    public const int EXCLUDED_ITEM_ICON = 105;
}
