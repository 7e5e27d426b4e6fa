using System.Globalization;
using System.Net.Http.Headers;
using System.Threading.Channels;
using Bugsnag;
using EvriLix.Logging.Bugsnag.Contracts;

namespace EvriLix.Logging.Bugsnag;

/// <summary>
/// Hands Bugsnag payloads to a single background loop so reporting never blocks the caller, and
/// counts unsent payloads so Flush can wait for the queue to empty.
/// </summary>
internal sealed class FlushableBugsnagDelivery : IDelivery
{
    private readonly HttpClient _httpClient;
    private readonly Channel<IPayload> _queue;
    private int _outstanding;
    /// <summary>
    /// Starts signalled because nothing is queued yet, so a Flush before any Send returns true at
    /// once.
    /// </summary>
    private readonly ManualResetEventSlim _drained = new(true);

    internal FlushableBugsnagDelivery(HttpClient httpClient)
    {
        _httpClient = httpClient;
        _queue = Channel.CreateUnbounded<IPayload>(
            new UnboundedChannelOptions
            {
                SingleReader = true,
                // never run continuations on the Send() caller's thread
                AllowSynchronousContinuations = false
            });

        _ = Task.Run(ProcessQueueAsync);
    }

    public void Send(IPayload payload)
    {
        // The count goes up and the event is reset before the write, so the reader can never bring
        // the count to zero and signal drained while this payload is still on its way in.
        Interlocked.Increment(ref _outstanding);
        _drained.Reset();
        // On an unbounded channel TryWrite only fails once the writer is completed, and nothing
        // shown completes it.
        _queue.Writer.TryWrite(payload);
    }

    private async Task ProcessQueueAsync()
    {
        try
        {
            while (true)
            {
                while (_queue.Reader.TryRead(out IPayload? payload))
                {
                    try
                    {
                        await SendAsync(payload).ConfigureAwait(false);
                    }
                    finally
                    {
                        // The count drops even when sending throws, so one failed payload cannot
                        // leave Flush waiting until its timeout.
                        if (Interlocked.Decrement(ref _outstanding) == 0)
                        {
                            _drained.Set();
                        }
                    }
                }

                // Returns false only when the writer is completed; then the loop ends and later
                // payloads are never sent.
                if (!await _queue.Reader.WaitToReadAsync().ConfigureAwait(false))
                {
                    break;
                }
            }
        }
        catch (Exception)
        {
            // swallow anything unexpected (an OutOfMemoryException from the queue itself, etc.)
            // Bugsnag should stay silent and errors should never propagate to the calling code
        }
    }

    /// <summary>
    /// Returns false when payloads are still outstanding after the timeout; it does not cancel
    /// them.
    /// </summary>
    public bool Flush(TimeSpan timeout)
    {
        return _drained.Wait(timeout);
    }

    // Replaces Bugsnag.DefaultDelivery.Deliver, which embeds the API key in the IPayload string and calls PayloadExtensions.SerializeString without checking for null
    // https://github.com/bugsnag/bugsnag-dotnet/blob/9dab859dcdfde8bdeebc7d4c5f66903a1b1e023e/Bugsnag/DefaultDelivery.cs
    private async Task SendAsync(IPayload payload)
    {
        try
        {
            // A null result means the payload could not be serialized, so it is dropped without a
            // request.
            byte[]? serializedPayload = payload.Serialize();
            if (serializedPayload is null)
            {
                return;
            }

            using HttpRequestMessage request = new(HttpMethod.Post, payload.Endpoint)
            {
                Content = new ByteArrayContent(serializedPayload)
            };

            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            if (payload.Headers is not null)
            {
                foreach (KeyValuePair<string, string> header in payload.Headers)
                {
                    // Headers are added without validation so Bugsnag's custom headers are sent as
                    // given.
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }

            // Bugsnag also expects a "Bugsnag-Sent-At" header with an ISO-compliant string
            request.Headers.Add("Bugsnag-Sent-At", DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));

            // The response status is not checked, so a rejected report counts as delivered.
            await _httpClient.SendAsync(request).ConfigureAwait(false);
        }
        catch (Exception)
        {
            // swallow anything - Bugsnag should be silent
        }
    }
}
