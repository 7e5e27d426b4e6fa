namespace EvriLix.Shared.Data;

/// <summary>
/// None is 0, so a default value means no job status.
/// </summary>
public enum UploadJobStatus
{
  None,
  Expired,
  ReceivedUrls,
  CompletedUpload,

  // The same status under the name that other versions' callers read: uploading once the URLs are received.
  Uploading = ReceivedUrls
}
