using Microsoft.Extensions.Logging;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule;

internal partial class JobChecksumComparer
{
	/// <summary>
	/// Any failure of the lookup counts as missing content, so the file is uploaded again.
	/// </summary>
	private async Task<bool> DoesCloudStorageContentExist(FileTreeFile node)
	{
		try
		{
			await _cloudStorageService.GetObjects(new[] { node.Url }, CancellationToken.None).ToArrayAsync();
			return true;
		}
		catch (Exception)
		{
			_logger.LogWarning("Content for `{Url}` not found, uploading it again", node.Url);
			return false;
		}
	}
}
