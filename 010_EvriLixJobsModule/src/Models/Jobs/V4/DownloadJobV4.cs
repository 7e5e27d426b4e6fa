/*
 * Download job for the V4 model, carrying the fetch-data callback parameters, file identity and
 * size in bytes.
 */
using EvriLix.Shared.Data;
using System.Threading;

namespace EvriLix.JobsModule.Models.Jobs.V4;

internal class DownloadJobV4(CancellationToken ct) : JobV4(ct)
{
    public override JobType Type => JobType.Download;
    public required CallbackData<FetchDataCallbackParameters> CallbackData { get; init; }
    public required FileIdentityV4 Identity { get; init; }
    public required long Size { get; init; }
}
