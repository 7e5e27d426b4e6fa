/*
 * Builds the app's locker record and its key record from a native create-locker result, using the
 * current user's id for the locker and the user's cloud URI for the keys.
 */
using EvriLix.Cloud.RalveRia.Data;
using EvriLix.Cloud.RalveRia.Utils.Interfaces;
using EvriLix.Core.UserSession;
using EvriLix.Data.Config;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;
using System;

namespace EvriLix.Cloud.RalveRia.Utils
{
    internal class LockerInfoParser : ILockerInfoParser
    {
        private readonly ICurrentUser _currentUser;

        public LockerInfoParser(ICurrentUser currentUser)
        {
            _currentUser = currentUser;
        }

        public CreatedLocker ConvertLockerInfo(RalveRiaCreateLockerResult createLockerResult)
        {
            // Null in gives null out, with no error.
            if (createLockerResult == null)
            {
                return null;
            }

            // Guid.Parse throws FormatException for an ItemId that is not a GUID; nothing here
            // catches it, so it reaches the caller.
            Guid lockerGuid = Guid.Parse(createLockerResult.ItemId);
            // IsRemoteLocker picks Remote or Local; LastUsedAt goes through DateTime.Parse, which
            // uses the current culture and throws on text it cannot read.
            Locker lockerInfo = new Locker(
                lockerGuid,
                createLockerResult.IsRemoteLocker ? LockerType.Remote : LockerType.Local,
                createLockerResult.LockerPath,
                DateTime.Parse(createLockerResult.LastUsedAt),
                _currentUser.User.Id,
                createLockerResult.CryptoVersion,
                createLockerResult.Permission,
                false,
                false);

            // The three keys are taken from the result in encryption, signing, volume order.
            ContainerKeys containerKeys = new ContainerKeys(
                createLockerResult.ContainerEncryptionSecretKey,
                createLockerResult.ContainerSigningSecretKey,
                createLockerResult.VolumeKey);

            // The same GUID identifies both the locker and its key record, which links the two.
            // A new container's config versions, as 054's ConfigCreator gives them.
            ItemContainerKeys itemContainerKeys = new ItemContainerKeys(
                createLockerResult.Name,
                lockerGuid,
                containerKeys,
                "3.0.0",
                1,
                _currentUser.User.CloudUri);

            return new CreatedLocker(lockerInfo, itemContainerKeys);
        }
    }
}
