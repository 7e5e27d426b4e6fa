/*
 * Holds one upload size cap in bytes: 10 × 1024 × 1024 × 1024 = 10737418240.
 */
namespace EvriLix.Shared.Data;

public static class SyncLimits
{
  public const long MaxUploadSizeBytes = 10737418240; // 10 GiB
}
