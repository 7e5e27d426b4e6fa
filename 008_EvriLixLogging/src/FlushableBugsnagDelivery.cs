using System;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Bugsnag;

namespace EvriLix.Logging;

/// <summary>
/// Bugsnag delivery that sends payloads one by one from a background queue and tracks how many are
/// pending so shutdown can wait for them.
/// </summary>
sealed class FlushableBugsnagDelivery : IDelivery
{
    private readonly HttpClient _httpClient;
    private readonly Channel<IPayload> _queue;
    private int _outstanding;
    private readonly Lock _outstandingLock = new();
    /// <summary>
    /// Starts signalled so Flush returns at once when nothing was ever queued.
    /// </summary>
    private readonly ManualResetEventSlim _drained = new(initialState: true);

    internal FlushableBugsnagDelivery(HttpClient httpClient)
    {
        _httpClient = httpClient;

        // Single reader: the background worker serialises all Bugsnag traffic.
        // Untracked sends (spans, sessions) and shutdown reports both need FIFO
        // with preserved order, which a per-send concurrent pool can't give.
        _queue = Channel.CreateUnbounded<IPayload>(new UnboundedChannelOptions
        {
            SingleReader = true,
            AllowSynchronousContinuations = false,
        });

        _ = Task.Run(ProcessQueueAsync);
    }

    public void Send(IPayload payload)
    {
        // Counter and event change under one lock so the worker's Set cannot slip between the
        // increment and the Reset.
        using (_outstandingLock.EnterScope())
        {
            _outstanding++;
            _drained.Reset();
        }

        // Unbounded channel: TryWrite always succeeds. If that ever changes
        // (dropped on overflow) the counter would leak, accepting a slightly
        // longer wait rather than silent data loss.
        _ = _queue.Writer.TryWrite(payload);
    }

    private async Task ProcessQueueAsync()
    {
        try
        {
            while (await _queue.Reader.WaitToReadAsync().ConfigureAwait(false))
            {
                while (_queue.Reader.TryRead(out var payload))
                {
                    try
                    {
                        // The decrement sits in finally so a failed send still counts as done and
                        // Flush is not left waiting.
                        await SendAsync(payload).ConfigureAwait(false);
                    }
                    finally
                    {
                        using (_outstandingLock.EnterScope())
                        {
                            if (--_outstanding == 0)
                                _drained.Set();
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
            // Worker must outlive any single send failure (already swallowed in SendAsync).
        }
    }

    /// <summary>
    /// Blocks the caller until every payload queued before this call has been sent and returned,
    /// or <paramref name="timeout"/> elapses. FIFO processing guarantees everything queued earlier
    /// finishes first, so there is no window where something puts us back into a busy state.
    /// </summary>
    public bool Flush(TimeSpan timeout)
    {
        // Returns false when the timeout passes before the queue empties; payloads queued after
        // this call can extend the wait.
        return _drained.Wait(timeout);
    }

    private async Task SendAsync(IPayload payload)
    {
        try
        {
            // Serialise before constructing the request.
            var json = payload.Serialize();
            // A null serialization drops the payload but still counts as processed.
            if (json == null)
            {
                return;
            }

            using var request = new HttpRequestMessage(HttpMethod.Post, payload.Endpoint)
            {
                Content = new ByteArrayContent(json)
            };

            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            if (payload.Headers != null)
            {
                foreach (var header in payload.Headers)
                {
                    // Without validation so library-supplied header values are passed through
                    // as-is.
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }

            request.Headers.Add("Bugsnag-Sent-At", DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
            // The response status is not checked; non-success replies are treated as delivered.
            await _httpClient.SendAsync(request).ConfigureAwait(false);
        }
        catch (Exception)
        {
            // Mustn't throw, it's intended to be called only from error handling logic
        }
    }
}
