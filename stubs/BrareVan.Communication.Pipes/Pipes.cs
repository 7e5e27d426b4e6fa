// Stand-in for the maker's BrareVan.Communication.Pipes library (not served): commands sent to a named pipe
// server, written from the callers (EvriLix.App's SingleInstanceDesktopApp relays a second launch's arguments to
// the running instance). One request per connection: a line of JSON naming the command's type and holding it,
// answered by a line of JSON that says whether a handler took it.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Security.Principal;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using BrareVan.Communication.Pipes.Client;
using BrareVan.Communication.Pipes.Common;
using BrareVan.Communication.Pipes.Server;

namespace BrareVan.Communication.Pipes
{
    /// <summary>Why a command could not be delivered.</summary>
    public sealed record CommandError(Exception LastException);
}

namespace BrareVan.Communication.Pipes.Common
{
    /// <summary>The name that servers listen on and clients connect to.</summary>
    public sealed record PipePublicName(string Name);

    public sealed record PipeTimeouts(TimeSpan Connect, TimeSpan Read)
    {
        public static PipeTimeouts DefaultServer { get; } = new(TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(10));
    }

    public sealed record IpcRequest(string Type, string Body);

    public sealed record IpcResponse(bool Handled, string Error);

    internal static class PipeWire
    {
        public static async Task WriteAsync<T>(Stream stream, T value, CancellationToken ct)
        {
            var line = JsonSerializer.Serialize(value) + "\n";
            var bytes = System.Text.Encoding.UTF8.GetBytes(line);
            await stream.WriteAsync(bytes, ct).ConfigureAwait(false);
            await stream.FlushAsync(ct).ConfigureAwait(false);
        }

        public static async Task<T> ReadAsync<T>(Stream stream, CancellationToken ct)
        {
            var buffer = new List<byte>();
            var one = new byte[1];
            while (await stream.ReadAsync(one, ct).ConfigureAwait(false) == 1 && one[0] != (byte)'\n')
            {
                buffer.Add(one[0]);
            }

            return JsonSerializer.Deserialize<T>(System.Text.Encoding.UTF8.GetString(buffer.ToArray()));
        }
    }
}

namespace BrareVan.Communication.Pipes.Server
{
    /// <summary>Answers the requests it knows; null passes the request on to the next one.</summary>
    public interface IServeRequest<TRequest, TResponse>
    {
        Task<TResponse> Serve(TRequest request, CancellationToken ct);
    }

    /// <summary>Runs the commands sent to it through the handler added for the command's type.</summary>
    public sealed class ServeCommandTarget : IServeRequest<IpcRequest, IpcResponse>, Info.IProvideServerInfo
    {
        private readonly ILogger<ServeCommandTarget> _logger;
        private readonly Dictionary<string, Func<string, Task>> _handlers = new();

        public ServeCommandTarget(ILogger<ServeCommandTarget> logger) => _logger = logger;

        public IEnumerable<string> CommandTypes => _handlers.Keys;

        public void Add<TCommand>(Func<TCommand, Task> handler) =>
            _handlers[typeof(TCommand).FullName!] = body => handler(JsonSerializer.Deserialize<TCommand>(body));

        public async Task<IpcResponse> Serve(IpcRequest request, CancellationToken ct)
        {
            if (!_handlers.TryGetValue(request.Type, out var handler))
            {
                return null;
            }

            _logger.LogDebug("Serving command {Type}", request.Type);
            await handler(request.Body).ConfigureAwait(false);
            return new IpcResponse(true, null);
        }
    }

    /// <summary>A server listening on one pipe name until its token is cancelled.</summary>
    public sealed class PipeServer
    {
        private readonly PipePublicName _name;
        private readonly bool _currentUserOnly;
        private readonly PipeTimeouts _timeouts;
        private readonly IServeRequest<IpcRequest, IpcResponse>[] _targets;
        private readonly ILogger _logger;

        internal PipeServer(PipePublicName name, bool currentUserOnly, PipeTimeouts timeouts,
            IServeRequest<IpcRequest, IpcResponse>[] targets, ILogger logger)
        {
            _name = name;
            _currentUserOnly = currentUserOnly;
            _timeouts = timeouts;
            _targets = targets;
            _logger = logger;
        }

        public async Task ExecuteAsync(CancellationToken ct)
        {
            var options = PipeOptions.Asynchronous | (_currentUserOnly ? PipeOptions.CurrentUserOnly : PipeOptions.None);
            while (!ct.IsCancellationRequested)
            {
                await using var pipe = new NamedPipeServerStream(_name.Name, PipeDirection.InOut,
                    NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, options);
                try
                {
                    await pipe.WaitForConnectionAsync(ct).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    return;
                }

                using var readTimeout = CancellationTokenSource.CreateLinkedTokenSource(ct);
                readTimeout.CancelAfter(_timeouts.Read);
                try
                {
                    var request = await PipeWire.ReadAsync<IpcRequest>(pipe, readTimeout.Token).ConfigureAwait(false);
                    IpcResponse response = null;
                    foreach (var target in _targets)
                    {
                        response = await target.Serve(request, readTimeout.Token).ConfigureAwait(false);
                        if (response is not null)
                        {
                            break;
                        }
                    }

                    await PipeWire.WriteAsync(pipe, response ?? new IpcResponse(false, $"No handler for {request.Type}"),
                        readTimeout.Token).ConfigureAwait(false);
                }
                catch (Exception ex) when (ex is IOException or JsonException or OperationCanceledException && !ct.IsCancellationRequested)
                {
                    _logger.LogWarning(ex, "Pipe request failed");
                }
            }
        }
    }

    public sealed class ServerStreamPool
    {
        private readonly ILoggerFactory _loggerFactory;
        private readonly bool _currentUserOnly;

        internal ServerStreamPool(ILoggerFactory loggerFactory, bool currentUserOnly)
        {
            _loggerFactory = loggerFactory;
            _currentUserOnly = currentUserOnly;
        }

        public PipeServer GetPipeServer(PipePublicName name, TimeSpan serveTimeout, PipeTimeouts timeouts,
            IServeRequest<IpcRequest, IpcResponse>[] targets) =>
            new(name, _currentUserOnly, timeouts with { Read = serveTimeout }, targets, _loggerFactory.CreateLogger<PipeServer>());
    }
}

namespace BrareVan.Communication.Pipes.Info
{
    /// <summary>A target that can tell which commands it serves.</summary>
    public interface IProvideServerInfo
    {
        IEnumerable<string> CommandTypes { get; }
    }

    /// <summary>Answers the "info" request with the commands that the targets serve, one per line.</summary>
    public sealed class ServeServerInformation : IServeRequest<IpcRequest, IpcResponse>
    {
        public const string InfoRequestType = "info";
        private readonly IProvideServerInfo[] _providers;

        public ServeServerInformation(IProvideServerInfo[] providers) => _providers = providers;

        public Task<IpcResponse> Serve(IpcRequest request, CancellationToken ct) =>
            Task.FromResult(request.Type == InfoRequestType
                ? new IpcResponse(true, string.Join("\n", _providers.SelectMany(p => p.CommandTypes)))
                : null);
    }

    /// <summary>The client side's settings and pool, which the command source reads.</summary>
    public sealed class ServerInfoDataCache
    {
        public ServerInfoDataCache(PipeClientSettings settings, IClientStreamPool pool, ILogger<ServerInfoDataCache> logger)
        {
            Settings = settings;
            Pool = pool;
        }

        public PipeClientSettings Settings { get; }

        public IClientStreamPool Pool { get; }
    }
}

namespace BrareVan.Communication.Pipes.Client
{
    public sealed class PipeClientSettings
    {
        public PipePublicName[] PipeNamesObserved { get; init; } = [];
    }

    /// <summary>Opens client connections to a pipe by name.</summary>
    public interface IClientStreamPool
    {
        Task<Stream> ConnectAsync(PipePublicName name, CancellationToken ct);
    }

    internal sealed class ClientStreamPool : IClientStreamPool
    {
        public async Task<Stream> ConnectAsync(PipePublicName name, CancellationToken ct)
        {
            var pipe = new NamedPipeClientStream(".", name.Name, PipeDirection.InOut, PipeOptions.Asynchronous);
            await pipe.ConnectAsync(ct).ConfigureAwait(false);
            return pipe;
        }
    }
}

namespace BrareVan.Communication.Pipes.Discovery
{
    /// <summary>The pipe names a command source tries, in order.</summary>
    public sealed class PipeLookup
    {
        public PipeLookup(PipePublicName[] names) => Names = names;

        public PipePublicName[] Names { get; }
    }
}

namespace BrareVan.Communication.Pipes.PubSub
{
    using BrareVan.Communication.Pipes.Discovery;
    using BrareVan.Communication.Pipes.Info;

    /// <summary>Sends a command to the first pipe in the lookup whose server takes it.</summary>
    public sealed class CommandSource
    {
        private readonly PipeLookup _lookup;
        private readonly IClientStreamPool _pool;
        private readonly ILogger<CommandSource> _logger;

        public CommandSource(PipeLookup lookup, IClientStreamPool pool, ServerInfoDataCache cache, ILogger<CommandSource> logger)
        {
            _lookup = lookup;
            _pool = pool;
            _logger = logger;
        }

        public async Task Command<TCommand>(TCommand command, Func<CommandError, Exception> onError, CancellationToken ct)
        {
            var request = new IpcRequest(typeof(TCommand).FullName!, JsonSerializer.Serialize(command));
            Exception last = new InvalidOperationException("No pipe to send to");
            foreach (var name in _lookup.Names)
            {
                try
                {
                    await using var stream = await _pool.ConnectAsync(name, ct).ConfigureAwait(false);
                    await PipeWire.WriteAsync(stream, request, ct).ConfigureAwait(false);
                    var response = await PipeWire.ReadAsync<IpcResponse>(stream, ct).ConfigureAwait(false);
                    if (response is { Handled: true })
                    {
                        return;
                    }

                    last = new InvalidOperationException(response?.Error ?? "No response");
                }
                catch (Exception ex) when (ex is IOException or TimeoutException or OperationCanceledException or JsonException)
                {
                    _logger.LogDebug(ex, "Sending to pipe {Name} failed", name.Name);
                    last = ex;
                }
            }

            throw onError(new CommandError(last));
        }
    }
}

namespace BrareVan.Communication.Pipes.Factory
{
    using BrareVan.Communication.Pipes.Server;

    public static class PipeFactory
    {
        /// <summary>Servers whose pipes admit only the given users (the current user, as the callers pass it).</summary>
        public static ServerStreamPool GetPipeServerStreamPool(ILoggerFactory loggerFactory, SecurityIdentifier[] allowedUsers) =>
            new(loggerFactory, allowedUsers.Length > 0);

        public static IClientStreamPool GetPipeClientStreamPool(ILoggerFactory loggerFactory) => new ClientStreamPool();
    }
}
