/*
 * Answers whether locker actions are allowed by asking every registered
 * IFeatureLockerActionValidator; an action is permitted only if all of them agree, and with no
 * validators registered every check taking a locker returns true. The parameterless overloads
 * check the current container instead, resolving the Lazy on first use. They return false when no
 * container is present or it is not mounted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvriLix.Core.Contracts;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Lockers;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Lockers
{
    [AppScope(Scope.Tray, true, AppUsing.Service)]
    public class LockerAllowedActionService : ILockerAllowedActionService
    {
        /// <summary>
        /// Lazy, so the current container is resolved on the first check rather than at
        /// construction.
        /// </summary>
        private readonly Lazy<ICurrentContainer> _currentContainer;
        private readonly IEnumerable<IFeatureLockerActionValidator> _featureLockerActionValidators;

        public LockerAllowedActionService(Lazy<ICurrentContainer> currentContainer, IEnumerable<IFeatureLockerActionValidator> featureLockerActionValidators)
        {
            _currentContainer = currentContainer;
            _featureLockerActionValidators = featureLockerActionValidators;
        }

        public bool CanEditAddDeleteFiles()
        {
            // Short-circuits before GetLocker, so no locker is fetched when there is no mounted
            // container.
            if (!_currentContainer.Value.HasValue || !_currentContainer.Value.Value.IsMounted)
            {
                return false;
            }

            var locker = _currentContainer.Value.GetLocker();
            return CanEditAddDeleteFiles(locker);
        }

        public bool CanEditAddDeleteFiles(Locker locker)
        {
            // All stops at the first validator that refuses.
            return _featureLockerActionValidators.All(x => x.CanEditAddDeleteFiles(locker));
        }

        public bool CanHandleUserAccess(Locker locker)
        {
            return _featureLockerActionValidators.All(x => x.CanHandleUserAccess(locker));
        }

        public bool CanHandleOwnerAccess()
        {
            if (!_currentContainer.Value.HasValue || !_currentContainer.Value.Value.IsMounted)
            {
                return false;
            }

            var locker = _currentContainer.Value.GetLocker();
            return CanHandleOwnerAccess(locker);
        }

        public bool CanHandleOwnerAccess(Locker locker)
        {
            return _featureLockerActionValidators.All(x => x.CanHandleOwnerAccess(locker));
        }

        public bool CanRenameLocker(Locker locker)
        {
            return _featureLockerActionValidators.All(x => x.CanRenameLocker(locker));
        }

        public bool CanDeleteLocker(Locker locker)
        {
            return _featureLockerActionValidators.All(x => x.CanDeleteLocker(locker));
        }
    }
}
