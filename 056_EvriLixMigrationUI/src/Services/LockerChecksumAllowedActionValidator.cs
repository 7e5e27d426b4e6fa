/*
 * Gates locker actions on checksum state: editing files, managing user or owner access and
 * renaming are allowed only for a non-null locker that the checksum fix manager does not report as
 * broken, while deletion is allowed in every case.
 */
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Lockers;

namespace EvriLix.MigrationUI.Services {
    public class LockerChecksumAllowedActionValidator : IFeatureLockerActionValidator {
        private readonly ILockerChecksumFixManager _lockerChecksumFixManager;

        public LockerChecksumAllowedActionValidator(ILockerChecksumFixManager lockerChecksumFixManager) {
            _lockerChecksumFixManager = lockerChecksumFixManager;
        }

        public bool CanEditAddDeleteFiles(Locker locker) {
            return locker != null && !_lockerChecksumFixManager.IsLockerBroken(locker.LockerId);
        }

        public bool CanHandleUserAccess(Locker locker) {
            return locker != null && !_lockerChecksumFixManager.IsLockerBroken(locker.LockerId);
        }

        public bool CanHandleOwnerAccess(Locker locker) {
            return locker != null && !_lockerChecksumFixManager.IsLockerBroken(locker.LockerId);
        }

        public bool CanRenameLocker(Locker locker) {
            return locker != null && !_lockerChecksumFixManager.IsLockerBroken(locker.LockerId);
        }

        /// <summary>
        /// Deletion skips both the null check and the broken check, so a broken locker can still be
        /// removed.
        /// </summary>
        public bool CanDeleteLocker(Locker locker) => true;
    }
}
