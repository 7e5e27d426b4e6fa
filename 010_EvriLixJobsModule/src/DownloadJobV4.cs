/*
 * A V4 download job with fetch callback data, file identity and size, cancellable through the
 * token it is built with.
 */
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule;

internal class DownloadJobV4(CancellationToken ct)
    : JobV4(ct)
{
    public override JobType Type => JobType.Download;

    public required CallbackData<FetchDataCallbackParameters> CallbackData { get; init; }

    public required FileIdentityV4 Identity { get; init; }

    public required long Size { get; init; }
}
