using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Application.SingleInstance
{
    /// <summary>
    /// Keeps the app to one instance: the first launch owns a mutex named by the app's id and listens on a
    /// named pipe of the same name; a later launch hands its arguments through that pipe to the running
    /// instance (App.InvokeRunningInstance) and exits.
    /// </summary>
    public sealed class ApplicationProxy : IDisposable
    {
        private const int ConnectTimeoutMs = 5000;

        private string _id;
        private Mutex _mutex;
        private CancellationTokenSource _listening;

        /// <summary>
        /// True when this process is now the running instance; false when another one is, after it was
        /// handed the arguments.
        /// </summary>
        public bool CreateOrInvoke(string id, string[] args)
        {
            _id = id;
            var mutex = new Mutex(true, id, out bool createdNew);
            if (createdNew)
            {
                _mutex = mutex;
                return true;
            }

            mutex.Dispose();
            Invoke(id, args ?? Array.Empty<string>());
            return false;
        }

        public void ListenForInvoke(App app)
        {
            _listening = new CancellationTokenSource();
            var token = _listening.Token;
            Task.Run(() => Listen(app, token));
        }

        private async Task Listen(App app, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    await using var server = new NamedPipeServerStream(_id, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                    await server.WaitForConnectionAsync(token);
                    var args = ReadArguments(server);
                    await app.Dispatcher.InvokeAsync(() => app.InvokeRunningInstance(args)).Task.Unwrap();
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (IOException)
                {
                }
            }
        }

        private static string[] ReadArguments(Stream stream)
        {
            using var reader = new BinaryReader(stream);
            var args = new string[reader.ReadInt32()];
            for (int i = 0; i < args.Length; i++)
            {
                args[i] = reader.ReadString();
            }

            return args;
        }

        private static void Invoke(string id, string[] args)
        {
            try
            {
                using var client = new NamedPipeClientStream(".", id, PipeDirection.Out);
                client.Connect(ConnectTimeoutMs);
                using var writer = new BinaryWriter(client);
                writer.Write(args.Length);
                foreach (var arg in args)
                {
                    writer.Write(arg);
                }
            }
            catch (TimeoutException)
            {
            }
            catch (IOException)
            {
            }
        }

        public void Dispose()
        {
            _listening?.Cancel();
            if (_mutex != null)
            {
                _mutex.ReleaseMutex();
                _mutex.Dispose();
                _mutex = null;
            }
        }
    }
}
