/*
 * Shows progress windows and feeds them. The single shared dialog view model is reset and
 * configured before each showing, either for a requested operation type or, on
 * StartLockerConversionMessage, for a locker conversion. Conversion progress is kept as two
 * counters: a total size set by InitializeConversionProgressBarMessage, and the bytes of finished
 * files. Each UpdateProgressBarMessage reports the finished bytes plus the current file's bytes.
 */
using System;
using System.Dynamic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using Caliburn.Micro;
using EvriLix.Application.DispatcherService;
using EvriLix.Application.WindowSettings;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.ProgressBar.ViewModels;
using EvriLix.Properties;
using EvriLix.Shell.Messages;
using EvriLix.SystemBase.Extensions;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Services.Progress {
	[AppScope(scope: Scope.ApplicationComposition, onAction: AppUsing.Icon)]
	public class ProgressDialogService : IProgressDialogService,
		IHandle<UpdateProgressBarMessage>,
		IHandle<StartLockerConversionMessage>,
		IHandle<InitializeConversionProgressBarMessage> {
		private const int PROGRESS_MAX_VALUE = 100;


		/// <summary>
		/// Bytes of files whose transfer fully completed during the current conversion; zeroed when
		/// a conversion dialog is shown.
		/// </summary>
		private ulong _totalBytesTransferred;
		/// <summary>
		/// Total size of the conversion, taken from InitializeConversionProgressBarMessage.
		/// </summary>
		private ulong _totalBytesDetected;

		private readonly ProgressBarDialogViewModel _progressBarDialogViewModel;
		private readonly Func<ProgressBarViewModel> _progressBarViewModelFactory;
		private readonly IWindowManager _windowManager;
		private readonly IDispatcherService _dispatcherService;
		private readonly IWindowSettingsService _windowSettingsService;

		public ProgressDialogService(
			IWindowManager windowManager,
			IDispatcherService dispatcherService,
			IWindowSettingsService windowSettingsService,
			ProgressBarDialogViewModel progressBarDialogViewModel,
			Func<ProgressBarViewModel> progressBarViewModelFactory) {
			_windowManager = windowManager;
			_dispatcherService = dispatcherService;
			_windowSettingsService = windowSettingsService;
			_progressBarDialogViewModel = progressBarDialogViewModel;
			_progressBarViewModelFactory = progressBarViewModelFactory;
		}

		public async Task<IProgressHandlerViewModel> ShowProgressBarDialog(ProgressOperationType operationType) {
			// When called off the UI thread, the method re-runs itself through the dispatcher and
			// returns that call's result, so the window work below only happens on the dispatcher
			// thread.
			if (!_dispatcherService.CheckAccess()) {
				return await _dispatcherService.Invoke(() =>
						ShowProgressBarDialog(operationType));
			}

			// The dialog view model is one shared instance, so Reset clears state left by an
			// earlier operation before the new values are set.
			_progressBarDialogViewModel.Reset();
			_progressBarDialogViewModel.MaxValue = PROGRESS_MAX_VALUE;
			// Only ConvertToLocker has a message and an icon; any other type leaves both null.
			_progressBarDialogViewModel.ProgressMessage = GetProgressMessage(operationType);
			_progressBarDialogViewModel.Icon = GetIcon(operationType);

			ExpandoObject settings = _windowSettingsService.GetSettings(isLocationCenterOwner: true);
			await _windowManager.ShowWindowAsync(_progressBarDialogViewModel, settings: settings);

			return _progressBarDialogViewModel;
		}

		public async Task<IProgressHandlerViewModel> ShowProgressBar() {
			if (!_dispatcherService.CheckAccess()) {
				return await _dispatcherService.Invoke(ShowProgressBar);
			}

			// Unlike the dialog, each call gets a new ProgressBarViewModel from the factory.
			ProgressBarViewModel model = _progressBarViewModelFactory();

			ExpandoObject settings = _windowSettingsService.GetSettings(isLocationCenterOwner: true);
			await _windowManager.ShowWindowAsync(model, settings: settings);

			return model;
		}

		private string GetProgressMessage(ProgressOperationType operationType) {
			return operationType switch {
				ProgressOperationType.ConvertToLocker => Strings.ConvertingToLocker,

				_ => null
			};
		}

		private ImageSource GetIcon(ProgressOperationType operationType) {
			return operationType switch {
				ProgressOperationType.ConvertToLocker => Properties.Resources.convert_to_locker.ToImageSource(),

				_ => null
			};
		}

		public async Task HandleAsync(UpdateProgressBarMessage message, CancellationToken cancellationToken) {
			// This method is handling a single update call, and it must not block (return Task.CompleteTask or run long running tasks on thrad using Task.Run)
			await Task.Run(
				() => _progressBarDialogViewModel.OperationProgressUpdated(_totalBytesTransferred + message.TotalBytesTransferred, _totalBytesDetected),
				cancellationToken);

			// A file counts as finished only when an update reports all its bytes, and its size
			// then joins the counter. For example, with files of 100 and 50 bytes: 40 of 100
			// reports 40, and 100 of 100 reports 100 and adds 100. After that, 25 of 50 reports
			// 125.
			if (message.TotalBytesTransferred == message.TotalFileSize) {
				_totalBytesTransferred += message.TotalFileSize;
			}
		}

		public Task HandleAsync(StartLockerConversionMessage message, CancellationToken cancellationToken) {
			return ShowConvertLockerTypeProgressBar(message.ConvertToCloud);
		}

		public Task HandleAsync(InitializeConversionProgressBarMessage message, CancellationToken cancellationToken) {
			_totalBytesDetected = message.TotalSize;

			return Task.CompletedTask;
		}

		private async Task<ProgressBarDialogViewModel> ShowConvertLockerTypeProgressBar(bool convertToCloud) {
			// The counters are zeroed here, so InitializeConversionProgressBarMessage must arrive
			// after StartLockerConversionMessage for its total to stay in effect.
			_totalBytesDetected = 0;
			_totalBytesTransferred = 0;
			_progressBarDialogViewModel.Reset();

			_progressBarDialogViewModel.MaxValue = PROGRESS_MAX_VALUE;
			_progressBarDialogViewModel.ProgressMessage = convertToCloud ? Strings.ConvertingToCloudLocker : Strings.ConvertingToLocalLocker;
			_progressBarDialogViewModel.Icon = (convertToCloud ? Properties.Resources.ConverToCloud : Properties.Resources.ConvertToLocal).ToImageSource();

			// Unlike ShowProgressBarDialog, this shows the window without the centering settings
			// and without a dispatcher check.
			await _windowManager.ShowWindowAsync(_progressBarDialogViewModel);
			return _progressBarDialogViewModel;
		}
	}
}
