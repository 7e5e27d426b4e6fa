using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using EvriLix.Cloud.Contracts;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Topics.LockerShare;
using EvriLix.Data.Models;
using EvriLix.Logging.Interfaces;
using EvriLix.Share.Contracts;
using EvriLix.Share.Models.ShareLockerViaLink;

namespace EvriLix.Share.Services
{
	/// <summary>
	/// Shares one file of a cloud locker through a link that the sync core creates, tells the app
	/// of each new link and revokes a link by deleting its temporary user, as ShareLockerViaLinkService
	/// does for a locker. The links made here are kept until they expire or are revoked, so that a
	/// caller can fetch the one already generated before creating a new one. Callers receive a failed
	/// Result, never an exception.
	/// </summary>
	public class ShareFileViaLinkService : IShareFileViaLinkService
	{
		private readonly ConcurrentDictionary<Guid, ShareFileViaLinkData> _generatedLinks = new ConcurrentDictionary<Guid, ShareFileViaLinkData>();
		private readonly INLCoreShareFileViaLinkService _ralveRiaShareFileViaLinkService;
		private readonly IClientGrpcShareEventsBroadcaster _shareEventsBroadcaster;
		private readonly IShareFileViaLinkEventsService _shareFileViaLinkEventsService;
		private readonly IShareApiClient _shareApiClient;
		private readonly IMelranexLogger _logger;

		public ShareFileViaLinkService(INLCoreShareFileViaLinkService ralveRiaShareFileViaLinkService,
			IClientGrpcShareEventsBroadcaster shareEventsBroadcaster,
			IShareFileViaLinkEventsService shareFileViaLinkEventsService,
			IShareApiClient shareApiClient,
			IMelranexLogger logger)
		{
			_ralveRiaShareFileViaLinkService = ralveRiaShareFileViaLinkService;
			_shareEventsBroadcaster = shareEventsBroadcaster;
			_shareFileViaLinkEventsService = shareFileViaLinkEventsService;
			_shareApiClient = shareApiClient;
			_logger = logger;
		}

		public Task<Result<ShareFileViaLinkData>> TryFetchGeneratedLink(Guid lockerId, Guid fileId)
		{
			// An expired link counts as none, as the explorer treats it.
			if (_generatedLinks.TryGetValue(fileId, out var link) && link.ExpiresOn > DateTime.UtcNow)
			{
				return Task.FromResult(Result.Ok(link));
			}

			return Task.FromResult(Result.Fail<ShareFileViaLinkData>(""));
		}

		public async Task<Result<ShareFileViaLinkData>> ShareFileViaLink(Guid lockerId, Guid fileId)
		{
			try
			{
				// The button event is sent before the attempt, so it is counted even when
				// generation fails.
				_shareFileViaLinkEventsService.SendGenerateLinkButton();

				var result = await _ralveRiaShareFileViaLinkService.ShareFileViaLink(lockerId, fileId);
				if (!result.Success || result.ShareFileViaLinkData is null)
				{
					_logger.Error($"Sharing file {fileId} of locker {lockerId} via link failed: {result.Error?.Details}");
					_shareFileViaLinkEventsService.SendGenerateLinkFail();
					return Result.Fail<ShareFileViaLinkData>(result.Error?.Details ?? "");
				}

				_shareFileViaLinkEventsService.SendGenerateLinkSuccess();
				_generatedLinks[fileId] = result.ShareFileViaLinkData;
				await _shareEventsBroadcaster.NotifyShareFileViaLinkGenerated(fileId, result.ShareFileViaLinkData);

				return Result.Ok(result.ShareFileViaLinkData);
			}
			catch (Exception e)
			{
				_logger.Error("Something went wrong while sharing a file via link.", e);
				return Result.Fail<ShareFileViaLinkData>("");
			}
		}

		public async Task<Result> InvalidateFileShareUrl(Guid temporaryUserId)
		{
			// An empty id fails at once, without calling the API.
			if (temporaryUserId.IsEmpty())
			{
				return Result.Fail("");
			}

			try
			{
				// The link is revoked by deleting its temporary user.
				await _shareApiClient.DeleteTemporaryUser(new DeleteTemporaryUserRequest { TemporaryUserId = temporaryUserId });

				foreach (var revoked in _generatedLinks.Where(l => l.Value.TemporaryUserId == temporaryUserId).ToArray())
				{
					_generatedLinks.TryRemove(revoked.Key, out _);
				}

				return Result.Ok();
			}
			catch (Exception e)
			{
				_logger.Error("Something went wrong while deleting a file's share link.", e);
				return Result.Fail("");
			}
		}
	}
}
