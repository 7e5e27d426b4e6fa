/*
 * Retries an outgoing IPC request after failures. Between attempts it waits, and the delay doubles
 * each time. When the attempts run out, it throws an AggregateException holding every failure it
 * collected. Blocking calls sleep the thread, while async calls await Task.Delay with the
 * instance's cancellation token. Dispose cancels that token: from then on no waits start, and the
 * loops stop after the current attempt, adding an OperationCanceledException to the aggregate. The
 * retry count and base delay are fixed per instance.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;
using Melranex.Communication.Ipc.Chaining.Abstract;
using Melranex.Communication.Ipc.Core.Data;
using EvriLix.Logging;
using EvriLix.Logging.Interfaces;

namespace EvriLix.Core.gRPC.Interceptors
{
    public class TemporaryRetryClientInterceptor : ClientInterceptorBase, IDisposable
    {
        /// <summary>
        /// Base wait in milliseconds, used by the one-argument constructor.
        /// </summary>
        public const int DELAY_DEFAULT_MS = 250;

        /// <summary>
        /// Upper bound on attempts. Because the loop is do-while, a value of 0 or less still makes
        /// one attempt.
        /// </summary>
        private readonly int _retries;
        private readonly int _delay;

        /// <summary>
        /// Owned by this instance and disposed in Dispose. _token is read from it once, in the
        /// constructor, and every call on this instance shares it.
        /// </summary>
        private readonly CancellationTokenSource _cts;
        private readonly CancellationToken _token;

        private readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();

        public TemporaryRetryClientInterceptor(int retries) : this(retries, DELAY_DEFAULT_MS) { }

        public TemporaryRetryClientInterceptor(int retries, int delay)
        {
            _retries = retries;
            _delay = delay;

            _cts = new CancellationTokenSource();
            _token = _cts.Token;
        }

        public override IpcResponse ExecuteRequest(IpcRequest request)
        {
            int tryNum = 0;
            int nextDelay = _delay;
            List<System.Exception> exceptions = new List<System.Exception>();

            // Example with 3 retries and 250 ms: three failing attempts wait 250, 500 and 1000 ms,
            // including a wait after the last attempt, and then throw an aggregate of the three
            // exceptions.
            do
            {
                tryNum++;

                try
                {
                    return base.DoExecuteRequest(request);
                }
                catch (RpcException e) when (e.StatusCode == StatusCode.Unavailable)
                {
                    exceptions.Add(e);

                    if (!_token.IsCancellationRequested)
                    {
                        // Thread.Sleep does not watch the token, so a Dispose during this wait
                        // only takes effect once the sleep ends.
                        Thread.Sleep(nextDelay);
                    }

                    nextDelay *= 2;
                }
                catch (System.Exception e)
                {
                    _logger.Warning($"IPC Request failed: {tryNum}, retry in {nextDelay} ms.", e);

                    exceptions.Add(e);

                    if (!_token.IsCancellationRequested)
                    {
                        Thread.Sleep(nextDelay);
                    }

                    nextDelay *= 2;
                }

                // Checked after every failure. Once the token is cancelled, no further attempt is
                // made, even if retries remain.
                if (_token.IsCancellationRequested)
                {
                    exceptions.Add(new OperationCanceledException(_token));
                    _logger.Warning("All retries have been cancelled.");
                    break;
                }
            } while (tryNum < _retries);

            // Yeet always throws. Its IpcResponse return type just lets it be used in a return
            // statement.
            return Yeet(exceptions);
        }

        public override async Task<IpcResponse> ExecuteRequestAsync(IpcRequest request)
        {
            int tryNum = 0;
            int nextDelay = _delay;
            List<System.Exception> exceptions = new List<System.Exception>();

            do
            {
                tryNum++;

                try
                {
                    // A successful attempt returns at once. Collection, waiting and doubling apply
                    // only to failed attempts.
                    return await base.DoExecuteRequestAsync(request);
                }
                catch (RpcException e) when (e.StatusCode == StatusCode.Unavailable)
                {
                    exceptions.Add(e);

                    if (!_token.IsCancellationRequested)
                    {
                        // If Dispose cancels during this delay, Task.Delay throws
                        // TaskCanceledException from inside the catch block. That exception leaves
                        // the method directly and never reaches the aggregate.
                        await Task.Delay(nextDelay, _token);
                    }

                    nextDelay *= 2;
                }
                catch (System.Exception e)
                {
                    _logger.Warning($"IPC Request failed: {tryNum}, retry in {nextDelay} ms.", e);

                    exceptions.Add(e);

                    if (!_token.IsCancellationRequested)
                    {
                        await Task.Delay(nextDelay, _token);
                    }

                    nextDelay *= 2;
                }

                if (_token.IsCancellationRequested)
                {
                    exceptions.Add(new OperationCanceledException(_token));
                    _logger.Warning("All retries have been cancelled.");
                    break;
                }
            } while (tryNum < _retries);

            return Yeet(exceptions);
        }

        /// <summary>
        /// Cancels the shared token, so running loops stop waiting. A request made after this gets
        /// one attempt and, if it fails, throws without waiting.
        /// </summary>
        public void Dispose()
        {
            if (!_cts.IsCancellationRequested)
            {
                _cts.Cancel();
            }

            _cts.Dispose();
        }

        private static IpcResponse Yeet(List<System.Exception> exceptions)
        {
            // The list holds one entry per failed attempt, plus an OperationCanceledException when
            // the loop ended by cancellation.
            throw new AggregateException(exceptions);
        }
    }
}
