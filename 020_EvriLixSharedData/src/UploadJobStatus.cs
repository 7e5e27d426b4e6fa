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

  // The stages of an upload job (010_EvriLixJobsModule's UploadJob).
  PreparingBatch,
  Uploading,
  Uploaded
}
