/*
 * Default values for user settings: auto-lock time, view mode and sidebar layout, section
 * expansion, confirmation prompts, locker destination and copy-or-move choices, and usage
 * counters.
 */
using EvriLix.Data.Enums;

namespace EvriLix.Data.Defaults
{
    public class UserSettingsConstants
    {
        /// <summary>
        /// In minutes, so the default auto-lock time is a quarter of an hour.
        /// </summary>
        public const int AUTO_LOCK_DEFAULT_MINUTES = 15;
        public const bool SHARE_STATS = true;
        public const FileExplorerViewMode VIEW_MODE = FileExplorerViewMode.MediumIcons;
        public const bool IS_SIDEBAR_VISIBLE = true;
        public const bool IS_MAIN_SECTION_EXPANDED = true;
        public const bool IS_SHARED_SECTION_EXPANDED = true;
        public const LockerDestinationEnum LOCKER_DESTINATION_OPTION = LockerDestinationEnum.Ask;
        public const bool NO_CONFIRMATION_FOR_SHARE_REMOVAL = false;
        public const bool NO_CONFIRMATION_FOR_LEAVE_LOCKER = false;
        public const bool WARN_BEFORE_OPENING_READONLY_LOCKER = true;
        /// <summary>
        /// The two copy-or-move defaults differ: locker operations default to Copy, while
        /// COPY_MOVE_SELECTION defaults to Ask.
        /// </summary>
        public const CopyOrMoveEnum LOCKER_OPERATION_OPTION = CopyOrMoveEnum.Copy;
        public const bool IS_FILE_ADDED = false;
        public const int LAUNCHED_COUNT = 0;
        public const int LEFT_SIDEBAR_WIDTH = 190;
        public const int FEEDBACK_CLOSED_COUNT = 0;
        public const int NPS_CLOSED_COUNT = 0;
        public const bool IS_ONBOARDING_PASSED = true;
        public const CopyOrMoveEnum COPY_MOVE_SELECTION = CopyOrMoveEnum.Ask;
    }
}
