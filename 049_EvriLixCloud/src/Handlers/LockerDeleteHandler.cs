/*
 * Deletes a cloud locker in three ordered steps. First it removes the locker's item key from the
 * API when the crypto version is 2 or lower. Then it deletes the locker through the NLSync client
 * manager with up to three attempts, and finally drops it from the local locker manager. A failed
 * step logs and returns the same localized delete-error result, and the later steps don't run. A
 * failure after the API delete leaves that item already deleted.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Cloud.NLSync.Interfaces;
using EvriLix.Core.Contracts;
using EvriLix.Core.Functional;
using EvriLix.Core.Keys;
using EvriLix.Core.UserSession;
using EvriLix.Data.Contracts;
using EvriLix.Data.Defaults;
using EvriLix.Data.Languages;
using EvriLix.Data.Lockers;
using EvriLix.Logging;
using EvriLix.Logging.Enums;

namespace EvriLix.Cloud.Handlers
{
	public class LockerDeleteHandler : CloudOperationHandler
	{
		/// <summary>
		/// Total number of calls WithRetry makes, counting the first one, not extra retries after
		/// it.
		/// </summary>
		private const int MAX_RETRY_COUNT = 3;

		private readonly INLSyncClientManager _nlSyncClientManager;
		private readonly IItemKeyService _itemKeyService;
		private readonly ILockerManager _lockerManager;

		private readonly Logging.Interfaces.IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();

		public LockerDeleteHandler(
			IInstanceLoader instanceLoader,
			INLSyncClientManager nlSyncClientManager,
			IItemKeyService itemKeyService,
			ILockerManager lockerManager
		) : base(instanceLoader)
		{
			_nlSyncClientManager = nlSyncClientManager;
			_itemKeyService = itemKeyService;
			_lockerManager = lockerManager;
		}

		public override async Task<Result> Run(params object[] parameters)
		{
			// Expects the Locker as the first argument; a missing or differently typed argument
			// throws here rather than producing a failed Result.
			var result = await DeleteLocker((Locker) parameters[0]);
			return result;
		}

		private async Task<Result> DeleteLocker(Locker locker)
		{
			// ItemKey (in API) is no longer required for migrated lockers
			// , but it is required for the older ones, hence we must delete them from nlsync & API
			var deleteApiItemResult = await DeleteApiItem(locker);
			if (!deleteApiItemResult.Success)
			{
				_logger.Error($"Failed to delete locker from API: {deleteApiItemResult.Error}");
				return Result.Fail(Strings.CloudSystrayServiceDeleteLockerError);
			}

			// Only the NLSync step is guarded, so an exception from DeleteApiItem or RemoveLocker
			// reaches the caller instead of becoming a failed Result.
			try
			{
				var deleteResult = await WithRetry(() => _nlSyncClientManager.DeleteCloudLocker(locker));
				if (!deleteResult.Success)
				{
					_logger.Error($"Failed to delete locker from nlsync: {deleteResult.Error}");
					return Result.Fail(Strings.CloudSystrayServiceDeleteLockerError);
				}
			}
			catch (Exception ex)
			{
				_logger.Error("Failed to delete Locker", ex);
				return Result.Fail(Strings.CloudSystrayServiceDeleteLockerError);
			}

			// Reached only after both remote deletions report success, so a failed remote delete
			// keeps the locker in the local manager.
			_lockerManager.RemoveLocker(locker);

			return Result.Ok();
		}

		private async Task<Result> DeleteApiItem(Locker locker)
		{
			// Lockers above crypto version 2 have no API item key. A version 3 locker succeeds
			// here without a call, while version 2 goes to DeleteItem.
			if (locker.CloudCryptoVersion > 2)
			{
				return Result.Ok();
			}

			var itemResult = await _itemKeyService.DeleteItem(locker.LockerId);
			return itemResult;
		}

		/// <summary>
		/// Trace with every call failing: attempts 0, 1 and 2 each call action and then wait
		/// Constants.DeleteLockerAttemptDelay. At 3 the loop ends and the third failure is
		/// returned. An exception from action is not caught here and ends the loop at once.
		/// </summary>
		private async Task<Result> WithRetry(Func<Task<Result>> action)
		{
			var attempt = 0;
			Result deleteResult;

			do
			{
				deleteResult = await action();
				if (deleteResult.Success)
				{
					return deleteResult;
				}

				await Task.Delay(Constants.DeleteLockerAttemptDelay);
				attempt++;
			} while (!deleteResult.Success && attempt < MAX_RETRY_COUNT);

			return deleteResult;
		}
	}
}
