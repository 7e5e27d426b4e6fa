/*
 * Declares a current bucket number plus success and failure notifications for uploads.
 */
#nullable enable

namespace EvriLix.JobsModule;

internal interface IConnectionScoreManager
{
	int CurrentBucket { get; }
	void UploadSucceeded();
	void UploadFailed();
}
