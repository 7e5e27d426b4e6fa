/*
 * Creates and recovers one-time share links for a locker. ShareLockerViaLink draws a random
 * 32-byte salt and a security code, stretches them into a client secret, and derives two sub-keys
 * from that secret. It builds a temporary identity whose private key is sealed with one sub-key,
 * then registers it with the share API. The salt and code are also sealed to the current user's
 * own key chain and stored with the link, which is what TryFetchLockerGeneratedLInk later decrypts
 * to rebuild the same URL and code. Both paths need an unlocked key chain and return null on
 * failure.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Melranex.SecureData;
using EvriLix.Api;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Functional.Cryptography;
using EvriLix.Core.Keys;
using EvriLix.Core.UserSession;
using EvriLix.Core.Wrappers.Interface;
using EvriLix.Data.Models;
using EvriLix.Data.Models.Vault;
using EvriLix.Data.Tray.Contracts.Cryptography;
using EvriLix.Data.Tray.Contracts.KeyChain;
using EvriLix.Data.Tray.Models;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.Share.Contracts;
using EvriLix.Share.Models;
using EvriLix.Share.Models.ShareLockerViaLink;
using EvriLix.Shared.Data;

namespace EvriLix.Share.Services
{
	internal class ShareLockerViaLinkCreateService : IShareLockerViaLinkCreateService
	{
		private readonly IIdentityCryptographyService _identityCryptographyService;
		private readonly IKeyChainLockService _keyChainLockService;
		private readonly IShareKeysRetriever _shareKeysRetriever;
		private readonly IDateTimeProvider _dateTimeProvider;
		private readonly IShareApiClient _shareApiClient;
		private readonly IItemKeyService _itemKeyService;
		private readonly ICurrentUser _currentUser;
		private readonly IMelranexLogger _logger;

		/// <summary>
		/// Added to the provider's UtcNow, so a link created now expires 14 days later.
		/// </summary>
		private static readonly TimeSpan DEFAULT_EXPIRY_TIME = TimeSpan.FromDays(14);
		private const string SHARE_VIA_LINK_RELATIVE_URL = "share/receiver/locker/unlock/";
		private const int OTP_LENGTH = 6;
		private const int SALT_LENGTH = 32;
		/// <summary>
		/// Half of SALT_LENGTH: the salt splits into two 16-byte parts with different roles in key
		/// derivation.
		/// </summary>
		private const int SALT_PART_LENGHT = 16;
		private const int DERIVED_KEY_BYTES_LENGHT = 32;

		/// <summary>
		/// Each context is paired with its own sub-key id (1 or 2), so the two keys derived from
		/// the same client secret differ.
		/// </summary>
		private const string BACKEND_AUTH_SECRET_CONTEXT = "backend_";
		private const int BACKEND_AUTH_SECRET_SUB_KEY_ID = 1;
		private const string ENCRYPTION_KEY_CONTEXT = "encrypti";
		private const int ENCRYPTION_KEY_SUB_KEY_ID = 2;
		private const string LINK_ENCRYPTION_SEPARATOR = ";";
		private const string SHARE_LINK_TYPE = "locker_share";
		/// <summary>
		/// Sent as UsageCountLimit for every temporary identity this service creates.
		/// </summary>
		private const int DEFAULT_COUNT_LIMIT = 1;

		public ShareLockerViaLinkCreateService(IIdentityCryptographyService identityCryptographyService,
			IKeyChainLockService keyChainLockService,
			IShareKeysRetriever shareKeysRetriever,
			IDateTimeProvider dateTimeProvider,
			IShareApiClient shareApiClient,
			IItemKeyService itemKeyService,
			ICurrentUser currentUser,
			IMelranexLogger logger)
		{
			_identityCryptographyService = identityCryptographyService;
			_keyChainLockService = keyChainLockService;
			_shareKeysRetriever = shareKeysRetriever;
			_dateTimeProvider = dateTimeProvider;
			_shareApiClient = shareApiClient;
			_itemKeyService = itemKeyService;
			_currentUser = currentUser;
			_logger = logger;
		}

		public async Task<ShareLockerViaLinkData> TryFetchLockerGeneratedLInk(Guid lockerId)
		{
			byte[] salt = null;
			try
			{
				GetLockerLinkRequest request = new GetLockerLinkRequest
				{
					ObjectId = lockerId,
					Type = SHARE_LINK_TYPE
				};

				Result<GetLockerLinkResponse[]> response = await _shareApiClient.GetLockerLink(request);

				// A failed call and an empty array both mean there is no link to recover.
				if (!response.Success || response.Value.Length <= 0)
				{
					return null;
				}

				// Only an entry matching both this locker and the locker_share type is used; if
				// several match, the first wins.
				GetLockerLinkResponse lockerLink = response.Value.FirstOrDefault(d => d.ObjectId == lockerId && d.Type == SHARE_LINK_TYPE);

				if (lockerLink == null)
				{
					return null;
				}

				var unlockedKeyChain = _keyChainLockService.GetUnlockedKeyChain();

				using (SecureByteArray secretBytes = unlockedKeyChain.GetSecretBytes())
				{
					// The server's LinkData holds what ShareLockerViaLink sent there: salt,
					// separator and code, sealed to this key chain's public key, so only this key
					// chain's secret key opens it.
					var decryptingResult = MySodium.SealCurvedDecrypt(Convert.FromBase64String(lockerLink.LinkData),
						secretBytes.Buffer, unlockedKeyChain.PublicKey);
					if (!decryptingResult.Success)
					{
						_logger.Error("Decryption of locker share via link data failed.");
						return null;
					}

					var utf8String = decryptingResult.Value.ToUTF8StringValue();

					// With the layout salt(32) + ";" + code(6), the last six characters of the
					// decoded text are the security code.
					byte[] otp = utf8String.Substring(utf8String.Length - OTP_LENGTH).ToBytes();
					// The salt is read from the raw bytes rather than the decoded text, so its
					// random bytes stay intact even if they are not valid UTF-8.
					salt = decryptingResult.Value.Take(SALT_LENGTH).ToArray();


					// The fragment is the Base64Url form of the 32-byte salt, the same URL
					// ShareLockerViaLink built; expiry and temporary user id come from the stored
					// server record.
					ShareLockerViaLinkData result = new ShareLockerViaLinkData
					{
						Url = "https://cloud.sharehost.example/share/receiver/locker/unlock/#" + Melranex.Communication.Ipc.Core.Utils.Base64Url.Encode(salt),
						ExpiresOn = lockerLink.ExpiresAt,
						TemporaryUserId = lockerLink.IdentityId,
						SecurityCodeBytes = otp
					};

					return result;
				}
			}
			catch (Exception e)
			{
				_logger.Error("Unexpected error while fetching a share link for locker " + lockerId, e);
				return null;
			}
			finally
			{
				// The salt is wiped once it has been encoded into the URL; the code is not wiped
				// because the caller receives it.
				SecureByteArray.Zero(salt);
			}
		}

		public async Task<ShareLockerViaLinkData> ShareLockerViaLink(Guid lockerId)
		{
			byte[] otp = null;
			byte[] salt = null;
			byte[] saltPart1 = null;
			byte[] saltPart2 = null;
			byte[] clientSecret = null;
			byte[] backendAuthSecret = null;

			try
			{
				VaultSharableItem item = await _itemKeyService.GetVaultItem(lockerId);

				if (item == null)
				{
					_logger.Error("Couldn't get the item for a locker with id " + lockerId);
					return null;
				}

				// Computed once so the value sent to the server and the value returned to the
				// caller are identical.
				DateTime expirationDate = _dateTimeProvider.UtcNow.Add(DEFAULT_EXPIRY_TIME);

				// SALT_LENGTH (32) random bytes. Both halves go into the URL
				// fragment through the salt, and both feed the key derivation below.
				salt = MySodium.GetRandomBytes(SALT_LENGTH);
				otp = OneTimePasswordGenerator.GetOTPBytes(OTP_LENGTH);
				// saltPart1 is both part of the hashed password and the salt stored with the
				// temporary identity; saltPart2 is the Argon salt.
				saltPart1 = salt.Take(SALT_PART_LENGHT).ToArray();
				saltPart2 = salt.Skip(SALT_PART_LENGHT).Take(SALT_PART_LENGHT).ToArray();

				// Example: a 6-byte code plus 16 bytes of saltPart1 gives a 22-byte password,
				// hashed with the 16-byte saltPart2.
				clientSecret = ArgonHashPassword(otp.Concat(saltPart1).ToArray(), saltPart2);

				// Sub-key 1 becomes the value sent to the server as LinkHash; the client secret
				// itself is never sent.
				backendAuthSecret =
					MySodium.CryptoKdfDeriveFromKey(clientSecret, BACKEND_AUTH_SECRET_SUB_KEY_ID, DERIVED_KEY_BYTES_LENGHT, BACKEND_AUTH_SECRET_CONTEXT.ToBytes());

				// Sub-key 2 encrypts the temporary identity's private key inside
				// CreateTemporaryIdentity.
				byte[] encryptionKey =
					MySodium.CryptoKdfDeriveFromKey(clientSecret, ENCRYPTION_KEY_SUB_KEY_ID, DERIVED_KEY_BYTES_LENGHT, ENCRYPTION_KEY_CONTEXT.ToBytes());

				using (TemporaryIdentity temporaryIdentity = CreateTemporaryIdentity(encryptionKey, saltPart1))
				{
					// The salt, the separator and the code are sealed to the sharer's own public
					// key, so TryFetchLockerGeneratedLInk can recover the link later.
					byte[] linkHash = MySodium
						.SealCurvedEncrypt(salt.Concat(LINK_ENCRYPTION_SEPARATOR.ToBytes()).Concat(otp).ToArray(),
							_keyChainLockService.GetUnlockedKeyChain().PublicKey)
						.Value;
					// An empty payload is sealed to the temporary identity's public key.
					byte[] linkData = MySodium.SealCurvedEncrypt(Array.Empty<byte>(), temporaryIdentity.PublicKey).Value;

					var result = await _shareApiClient.ShareLockerViaLink(new ShareLockerViaLinkRequest
					{
						UserKey = CreateTemporaryUserKeyForRequest(temporaryIdentity),
						TemporaryIdentityParameters = CreateTemporaryIdentityParametersForRequest(expirationDate, backendAuthSecret, Convert.ToBase64String(linkHash),
							Convert.ToBase64String(linkData)),
						Share = await CreateTemporaryShareForRequest(temporaryIdentity, item)
					});

					if (!result.Success)
					{
						_logger.Error("API call to generate a share link for locker failed", new ApiException(result.Error));
						return null;
					}

					var data = new ShareLockerViaLinkData
					{
						TemporaryUserId = result.Value.TemporaryUserId,
						ExpiresOn = expirationDate,
						SecurityCodeBytes = otp.Copy(),
						Url = "https://cloud.sharehost.example/share/receiver/locker/unlock/#" + Melranex.Communication.Ipc.Core.Utils.Base64Url.Encode(salt),
					};

					return data;
				}
			}
			catch (Exception e)
			{
				_logger.Error("Unexpected error while generating a share link for locker " + lockerId, e);
				return null;
			}
			finally
			{
				// Wipes every intermediate secret on success, on failure and on exception; Zero is
				// also reached with null for arrays never assigned.
				SecureByteArray.Zero(salt);
				SecureByteArray.Zero(saltPart1);
				SecureByteArray.Zero(saltPart2);
				SecureByteArray.Zero(otp);
				SecureByteArray.Zero(clientSecret);
				SecureByteArray.Zero(backendAuthSecret);
			}
		}

		private static TemporaryUserKey CreateTemporaryUserKeyForRequest(TemporaryIdentity temporaryIdentity)
		{
			// DekInfo and Version are fixed strings sent unchanged with every temporary key.
			return new TemporaryUserKey
			{
				IdentityKeyId = temporaryIdentity.IdentityKeyId,
				PublicKey = temporaryIdentity.PublicKey,
				EncryptedPrivateKey = temporaryIdentity.EncryptedPrivateKey,
				PrivateSignature = temporaryIdentity.PrivateSignature,
				DekInfo = "XChaCha20-Poly1305-IETF",
				Version = "1.2.0",
			};
		}

		private static TemporaryIdentityParameters CreateTemporaryIdentityParametersForRequest(DateTime expirationDate, byte[] linkHash, string linkData,
			string description)
		{
			return new TemporaryIdentityParameters
			{
				ExpiresAt = expirationDate,
				UsageCountLimit = DEFAULT_COUNT_LIMIT,
				LinkHash = linkHash,
				LinkData = linkData,
				Description = description
			};
		}

		private async Task<TemporaryShare> CreateTemporaryShareForRequest(TemporaryIdentity temporaryIdentity, VaultSharableItem item)
		{
			// The sharer is identified by the unlocked key chain's Guid and the signed-in user's
			// email; the item key comes from the retriever for this temporary identity.
			return new TemporaryShare
			{
				ItemId = item.Id,
				SharerIdentityKeyId = _keyChainLockService.GetUnlockedKeyChain().Guid,
				SharerEmail = _currentUser.User.Email,
				Key = await _shareKeysRetriever.GetLockerShareViaLinkKey(item, temporaryIdentity)
			};
		}

		private TemporaryIdentity CreateTemporaryIdentity(byte[] encryptionKey, byte[] salt)
		{
			// The key pair is disposed at the end of this block, which is why the public key is
			// copied into the returned identity.
			using (SecureKeyPair identityKeyPair = _identityCryptographyService.GenerateIdentityKeyPair())
			{
				var result = _identityCryptographyService.EncryptKey(identityKeyPair.PrivateKey,
					SecureValue.CreateAndDisposeSource(encryptionKey, DataProtectionScope.CurrentUser));

				byte[] signature;

				using (var privateKey = identityKeyPair.PrivateKey.GetSecureByteArray(true))
				{
					// The encrypted private key is signed with the plain private key it wraps.
					signature =
						MySodium.SignData(result.GetBytes(),
							privateKey.Buffer);
				}

				// Each temporary identity gets a fresh random id; the salt passed in is saltPart1.
				return new TemporaryIdentity(Guid.NewGuid(),
					identityKeyPair.PublicKey.Copy(),
					salt,
					result.GetBytes(),
					signature);
			}
		}

		private static byte[] ArgonHashPassword(byte[] password, byte[] salt)
		{
			// The password is wrapped in a SecureValue scoped to the current user before Argon
			// hashing with the given salt.
			using (var secureValue = SecureValue.Create(password, DataProtectionScope.CurrentUser))
			{
				return MySodium.ArgonHash(secureValue, salt);
			}
		}
	}
}
