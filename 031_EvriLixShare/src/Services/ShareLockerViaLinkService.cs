/*
 * Front end for locker link sharing that wraps the create service with analytics events and
 * exception handling. It also revokes a link by deleting its temporary user, and reads link data
 * kept in the user's locker settings. Failures come back as null or as a failed Result rather than
 * as exceptions.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Melranex.SecureData;
using EvriLix.Api;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Functional.Cryptography;
using EvriLix.Core.Topics.LockerShare;
using EvriLix.Core.UserSession;
using EvriLix.Core.Wrappers.Interface;
using EvriLix.Data;
using EvriLix.Data.Models;
using EvriLix.Data.Tray.Contracts.Cryptography;
using EvriLix.Data.Tray.Contracts.KeyChain;
using EvriLix.Data.Tray.Models;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.Share.Contracts;
using EvriLix.Share.Models;
using EvriLix.Share.Models.ShareLockerViaLink;
using ZetaLongPaths;

namespace EvriLix.Share.Services
{
	public class ShareLockerViaLinkService : IShareLockerViaLinkService
	{
		private readonly IUserSettingsManager _userSettingsManager;
		private readonly IKeyChainLockService _keyChainLockService;
		private readonly IShareLockerViaLinkCreateService _shareLockerViaLinkCreateService;
		private readonly IShareLockerViaLinkEventsService _shareLockerViaLinkEventsService;
		private readonly IShareApiClient _shareApiClient;
		private readonly IMelranexLogger _logger;

		public ShareLockerViaLinkService(IUserSettingsManager userSettingsManager,
			IKeyChainLockService keyChainLockService,
			IShareLockerViaLinkEventsService shareLockerViaLinkEventsService,
			IShareLockerViaLinkCreateService shareLockerViaLinkCreateService,
			IShareApiClient shareApiClient,
			IMelranexLogger logger)
		{
			_userSettingsManager = userSettingsManager;
			_keyChainLockService = keyChainLockService;
			_shareLockerViaLinkEventsService = shareLockerViaLinkEventsService;
			_shareLockerViaLinkCreateService = shareLockerViaLinkCreateService;
			_logger = logger;
			_shareApiClient = shareApiClient;
		}

		public async Task<ShareLockerViaLinkData> TryFetchGeneratedLink(Guid lockerId)
		{
			try
			{
				// Any exception escaping the create service is logged here and turned into null.
				return await _shareLockerViaLinkCreateService.TryFetchLockerGeneratedLInk(lockerId);
			}
			catch (Exception e)
			{
				_logger.Error("Something went wrong while fetching link to a locker.", e);
				return null;
			}
		}
		public async Task<ShareLockerViaLinkData> ShareLockerViaLink(Guid lockerId)
		{
			try
			{
				// The button event is always sent first; exactly one of fail or success follows,
				// unless an exception skips both.
				_shareLockerViaLinkEventsService.SendGenerateLinkButton();

				var result = await _shareLockerViaLinkCreateService.ShareLockerViaLink(lockerId);
				if (result == null)
				{
					_shareLockerViaLinkEventsService.SendGenerateLinkFail();
					return null;
				}

				_shareLockerViaLinkEventsService.SendGenerateLinkSuccess();

				return result;
			}
			catch (Exception e)
			{
				_logger.Error("Something went wrong while sharing a locker via link.", e);
				return null;
			}
		}

		public async Task<Result> InvalidateLockerShareUrl(Guid temporaryUserId)
		{
			// An empty id fails at once without calling the API.
			if (temporaryUserId.IsEmpty())
			{
				return Result.Fail("");
			}

			try
			{
				// Ok is returned whenever this call completes without throwing; an ApiException or
				// any other exception gives a failed Result with an empty message.
				await _shareApiClient.DeleteTemporaryUser(new DeleteTemporaryUserRequest { TemporaryUserId = temporaryUserId });

				return Result.Ok();
			}
			catch (ApiException)
			{
				return Result.Fail("");
			}
			catch (Exception)
			{
				return Result.Fail("");
			}
		}

		public ShareLockerViaLinkData GetShareLockerViaLinkData(Guid lockerId)
		{
			try
			{
				LockerSettings lockerSettings = _userSettingsManager.GetLockerSettings(lockerId);

				// A locker with no stored share data has no link, so null is returned without
				// touching the key chain.
				if (lockerSettings.ShareLockerData.IsNullOrEmpty())
				{
					return null;
				}

				var unlockedKeyChain = _keyChainLockService.GetUnlockedKeyChain();

				using (SecureByteArray secretBytes = unlockedKeyChain.GetSecretBytes())
				{
					// The stored settings value is Base64 of data sealed to this key chain's
					// public key; the secret bytes are released when the using block ends.
					var encryptResult = MySodium.SealCurvedDecrypt(Convert.FromBase64String(lockerSettings.ShareLockerData),
						secretBytes.Buffer, unlockedKeyChain.PublicKey);

					if (!encryptResult.Success)
					{
						_logger.Error("Decryption of locker share via link data failed.");
						return null;
					}

					// The decrypted bytes are UTF-8 JSON of a ShareLockerViaLinkData.
					return JsonConvert.DeserializeObject<ShareLockerViaLinkData>(encryptResult.Value.ToUTF8StringValue());
				}

			}
			catch (Exception e)
			{
				_logger.Error("Failed to retrieve data for locker share via link.", e);
				return null;
			}
		}
	}
}
