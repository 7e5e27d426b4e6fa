/*
 * Decides whether this process is the first instance by creating a named mutex with initial
 * ownership. The first instance keeps the mutex and starts a named-pipe command server limited to
 * the current user's SID. Each RelayLaunchCommand that server receives is pushed, under a lock, to
 * SubsequentLaunches subscribers. A later instance instead sends its arguments to that server,
 * waiting up to 10 seconds, and reports false. Dispose stops the server, then disposes the mutex,
 * the subject and the logger factory.
 */
using System.Runtime.CompilerServices;
using System.Security.Principal;
using Microsoft.Extensions.Logging;
using EvriLix.Logging;
using EvriLix.Shared;
using BrareVan.Communication.Pipes;
using BrareVan.Communication.Pipes.Client;
using BrareVan.Communication.Pipes.Common;
using BrareVan.Communication.Pipes.Discovery;
using BrareVan.Communication.Pipes.Factory;
using BrareVan.Communication.Pipes.Info;
using BrareVan.Communication.Pipes.PubSub;
using BrareVan.Communication.Pipes.Server;
using R3;

namespace EvriLix.App
{
	/// <summary>
	/// Enforces single running instance of the application and transfers launch args to the running
	/// one
	/// </summary>
	internal sealed class SingleInstanceDesktopApp : IDisposable
	{
		private const string MUTEX_NAME = "Global\\{BF7B051B-2E2E-4E1D-B1A3-D58723D30E1E}";
		private const string PIPE_NAME =
			"DraviRel\\EvriLix\\{BF7B051B-2E2E-4E1D-B1A3-D58723D30E1E}";
		/// <summary>
		/// ServeTimeout is handed to the pipe server; SendTimeout cancels a client send that takes
		/// longer.
		/// </summary>
		private static readonly TimeSpan ServeTimeout = TimeSpan.FromSeconds(10);
		private static readonly TimeSpan SendTimeout = TimeSpan.FromSeconds(10);

		private bool _isDisposed;
		private Mutex? _mutexApplication;
		private IDisposable? _server;
		private readonly Subject<string[]> _relayedLaunches = new();
		/// <summary>
		/// Serialises OnNext so two relayed launches never reach subscribers at the same time.
		/// </summary>
		private readonly Lock _relayLock = new();
		private readonly ILoggerFactory _loggerFactory;
		private readonly ILogger<SingleInstanceDesktopApp> _logger;

		public SingleInstanceDesktopApp()
		{
			_loggerFactory = LoggerProvider.CreateLoggerFactory();
			_logger = _loggerFactory.CreateLogger<SingleInstanceDesktopApp>();
		}

		/// <summary>
		/// Subscribers get a read-only view and cannot push values into the subject.
		/// </summary>
		public Observable<string[]> SubsequentLaunches => _relayedLaunches.AsObservable();

		/// <summary>
		/// Try to claim the desktop app instance.
		/// </summary>
		/// <param name="arguments">Command line arguments specified when launching the app.</param>
		/// <returns>
		/// Returns <c>true</c> if this instance is the first one to be launched. Otherwise - returns
		/// false and passes arguments to the desktop instance.
		/// </returns>
		public bool TryClaimInstance(string[] arguments)
		{
			_logger.LogInformation("Received launch request");
			arguments = TryFillArguments(arguments);
			// isFirst is true only when this call created the mutex. The field keeps the handle
			// alive until Dispose, in both outcomes.
			_mutexApplication = new(true, MUTEX_NAME, out bool isFirst);
			if (isFirst)
			{
				_logger.LogInformation("First instance");
				// If the server cannot start, this still returns true; _server becomes
				// Disposable.Empty and no launches are relayed.
				_server = TryStartRelayServer();

				return true;
			}

			SendRelayToRunningInstance(arguments);

			return false;
		}

		private IDisposable TryStartRelayServer()
		{
			try
			{
				_logger.LogInformation("Starting single-instance pipe server");

				return StartCommandServer<RelayLaunchCommand>(PIPE_NAME, HandleRelayedLaunch);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error encountered when creating single-instance pipe server");
			}

			return Disposable.Empty;
		}

		private Task HandleRelayedLaunch(RelayLaunchCommand command)
		{
			using (_relayLock.EnterScope())
			{
				_logger.LogInformation("Relayed launch received");
				_relayedLaunches.OnNext(command.Args);
			}

			return Task.CompletedTask;
		}

		private void SendRelayToRunningInstance(string[] arguments)
		{
			try
			{
				// A list pattern matching exactly one argument equal to "-Embedding"; such
				// launches are dropped with a warning.
				if (arguments is ["-Embedding"])
				{
					_logger.LogWarning("Received startup request, but there is instance already running. Aborting.");
					return;
				}
				_logger.LogInformation("Running instance detected, relaying launch args");
				// Blocks until the command completes or fails. Any exception, including the
				// timeout, is caught and logged below.
				SendCommand<RelayLaunchCommand>(PIPE_NAME, new RelayLaunchCommand(arguments));
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error encountered when relaying launch args");
			}
		}

		private static string[] TryFillArguments(string[] arguments)
		{
			// Example: the caller passes [] and the process was started as "app.exe /x".
			// GetCommandLineArgs returns ["app.exe", "/x"], so ["/x"] is returned. With only the
			// executable, the empty array is kept.
			if (arguments.Length == 0)
			{
				string[] commandLineArgs = Environment.GetCommandLineArgs();
				if (commandLineArgs.Length > 1)
				{
					arguments = commandLineArgs[1..];
				}
			}

			return arguments;
		}

		private IDisposable StartCommandServer<TCommand>(string pipeName, Func<TCommand, Task> handler)
		{
			var target = new ServeCommandTarget(_loggerFactory.CreateLogger<ServeCommandTarget>());
			target.Add(handler);
			var pool = PipeFactory.GetPipeServerStreamPool(_loggerFactory, CurrentUserOnly());
			var serverInfo =
				new ServeServerInformation(new IProvideServerInfo[] { target });
			var server = pool.GetPipeServer(
				new PipePublicName(pipeName), ServeTimeout, PipeTimeouts.DefaultServer,
				new IServeRequest<IpcRequest, IpcResponse>[] { target, serverInfo });

			var stopServer = new CancellationTokenSource();
			// The continuation runs only on a faulted task, so a cancelled server is not logged.
			_ = server.ExecuteAsync(stopServer.Token)
				.ContinueWith(t => _logger.LogError(t.Exception!, "Pipe server terminated unexpectedly"),
							  CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.Default);

			// This is the disposable stored in _server; disposing it cancels the server token.
			return Disposable.Create(() =>
			{
				stopServer.Cancel();
				stopServer.Dispose();
			});
		}

		private static SecurityIdentifier[] CurrentUserOnly()
		{
			using var identity = WindowsIdentity.GetCurrent();
			// A null user SID yields an empty array passed to the pool.
			return identity.User switch
			{
				null => [],
				{} user => [user]
			};
		}

		private void SendCommand<TCommand>(string pipeName, TCommand command)
		{
			var publicPipeName = new PipePublicName(pipeName);
			IClientStreamPool pool = PipeFactory.GetPipeClientStreamPool(_loggerFactory);
			// A fresh client pipeline is built per send, observing only this one pipe name.
			var source = new CommandSource(new PipeLookup([publicPipeName]), pool,
										   new ServerInfoDataCache(
											   new PipeClientSettings { PipeNamesObserved = [publicPipeName] }, pool,
											   _loggerFactory.CreateLogger<ServerInfoDataCache>()),
										   _loggerFactory.CreateLogger<CommandSource>());
			using var sendTimeout = new CancellationTokenSource(SendTimeout);
			// Failures are turned into InvalidOperationException; GetResult waits synchronously
			// and rethrows to the caller.
			source.Command(command,
						   error => new InvalidOperationException(
							   $"Pipe command failed: {error.LastException}"), sendTimeout.Token)
				.GetAwaiter()
				.GetResult();
		}

		public void Dispose()
		{
			// Repeated calls do nothing.
			if (_isDisposed)
				return;

			_isDisposed = true;
			_server?.Dispose();
			_mutexApplication?.Dispose();
			_relayedLaunches.Dispose();
			_loggerFactory.Dispose();
		}
	}

	/// <summary>
	/// The payload carries the launch arguments across the pipe to the first instance.
	/// </summary>
	internal sealed record RelayLaunchCommand(string[] Args);
}
