using System.Windows;
using EvriLix.Shared.Contracts;
using EvriLix.UI;
using IExceptionHandler = EvriLix.Shared.Contracts.IExceptionHandler;
using Window = System.Windows.Window;

namespace EvriLix.App
{
	/// <summary>
	/// Opens WPF windows on the main thread scheduler. Each method requires TWindow to derive
	/// directly from Window; a class derived from a Window subclass fails the check and throws
	/// inside the scheduled call.
	/// </summary>
	public class WindowShowingService : IWindowShowingService
	{
		private readonly IMainThreadScheduler _mainThreadScheduler;

		public WindowShowingService(IMainThreadScheduler mainThreadScheduler)
		{
			_mainThreadScheduler = mainThreadScheduler;
		}

		public void ShowWindow<TWindow>(object viewModel) where TWindow : new()
		{
			_mainThreadScheduler.Invoke(() =>
			{
				var window = new TWindow();

				Type? baseType = window.GetType().BaseType;
				// Only the immediate base type is compared, so an indirect Window subclass is
				// rejected here.
				if (baseType != typeof(Window))
				{
					throw new ArgumentException("Specified window type is not WPF window");
				}
				var wpfWindow = window as Window;
				wpfWindow!.DataContext = viewModel;
				// Without keyboard interop a modeless WPF window hosted next to Windows Forms does
				// not receive keyboard input properly.
				System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(wpfWindow);
				wpfWindow.Show();
			});
		}

		/// <summary>
		/// Used when creating a generic window with a viewModelFactory.
		/// Will generally be called if <see cref="ShowWindow{TWindow}(object)"/> fails due to ambiguous viewModel when matching types.
		/// </summary>
		/// <param name="viewModelFactory">A factory method for creating the viewmodel in the calling assebmly.</param>
		public void ShowWindow<TWindow, TViewModel>(Func<TViewModel> viewModelFactory) where TWindow : new()
		{
			_mainThreadScheduler.Invoke(() =>
			{
				var window = new TWindow();

				Type? baseType = window.GetType().BaseType;
				if (baseType != typeof(Window))
				{
					throw new ArgumentException("Specified window type is not WPF window");
				}
				var wpfWindow = window as Window;
				wpfWindow!.DataContext = viewModelFactory.Invoke();
				System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(wpfWindow);
				wpfWindow.Show();
			});
		}

		public async Task ShowAwaitableWindow<TWindow, TViewModel>(
			Func<TViewModel> viewModelFactory,
			CancellationToken cancellationToken = default
		) where TWindow : new()
		{
			// Completes when the window closes, or is canceled when the token fires.
			var tcs = new TaskCompletionSource();
			Window? windowHolder = null;

			// Registered before the window exists; if cancellation comes first, windowHolder is
			// still null and only the task is canceled.
			CancellationTokenRegistration reg = cancellationToken.Register(() =>
			{
				_mainThreadScheduler.Invoke(() =>
				{
					windowHolder?.Close();
					tcs.TrySetCanceled(cancellationToken);
				});
			});

			await _mainThreadScheduler.InvokeAsync(() =>
			{
				var window = new TWindow();

				Type? baseType = window.GetType().BaseType;
				if (baseType != typeof(Window))
				{
					throw new ArgumentException("Specified window type is not WPF window");
				}

				var wpfWindow = window as Window;
				windowHolder = wpfWindow;

				wpfWindow!.DataContext = viewModelFactory.Invoke();
				System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(wpfWindow);

				// Unregistering here stops a later cancellation from closing an
				// already closed window; TrySetResult tolerates a prior cancel.
				wpfWindow.Closed += (_, _) =>
				{
					reg.Unregister();
					tcs.TrySetResult();
				};

				wpfWindow.Show();
			});

			await tcs.Task;
		}

		/// <summary>
		/// Used when creating a generic window with a viewModelFactory.
		/// The viewmodel will dispose itself when the window closes.
		/// </summary>
		public void ShowWindowWithLifetime<TWindow, TViewModel>(
			Func<TViewModel> viewModelFactory
		)
			where TWindow : new()
			where TViewModel : IDisposable
		{
			_mainThreadScheduler.Invoke(() =>
			{
				var window = new TWindow();

				Type? baseType = window.GetType().BaseType;
				if (baseType != typeof(Window))
				{
					throw new ArgumentException("Specified window type is not WPF window");
				}
				var wpfWindow = window as Window;
				TViewModel viewModel = viewModelFactory.Invoke();
				wpfWindow!.DataContext = viewModel;
				System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(wpfWindow);

				// The view model lives exactly as long as its window and is disposed once on
				// Closed.
				wpfWindow.Closed += (_, _) => viewModel.Dispose();
				wpfWindow.Show();
			});
		}
	}
}
