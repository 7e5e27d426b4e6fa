/*
 * Supports dragging explorer items, dropping them into locker folders and importing files dropped
 * from the system shell. A mouse press records a start point through SetDragStartPoint. Mouse
 * moves then call CheckIfMouseMovedFarEnough, which sets a flag that stays set until
 * ResetMouseMovedFarEnough. While dragging, the adorner methods create, move and remove a ghost
 * image. On drop, ItemsDropped takes one of two paths: items carrying the in-explorer format are
 * copied or moved with progress, and shell file paths are imported after the user's copy or move
 * choice.
 */
namespace EvriLix.Services.DragDropService
{
	using EvriLix.SystemBase;
	using EvriLix.SystemBase.Utils;
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using System.Windows;
	using System.Windows.Documents;
	using System.Windows.Input;
	using Caliburn.Micro;
	using EvriLix.Core.Analytics;
	using EvriLix.Core.Contracts;
	using EvriLix.Core.Extensions;
	using EvriLix.Data;
	using EvriLix.Data.Client.Contracts;
	using EvriLix.Data.Client.Contracts.DragDrop;
	using EvriLix.Data.Client.Contracts.Windows;
	using EvriLix.Data.Client.Enums;
	using EvriLix.Data.Client.Messages;
	using EvriLix.Data.Contracts;
	using EvriLix.Data.Defaults;
	using EvriLix.Data.Enums;
	using EvriLix.Data.Languages;
	using EvriLix.FileExplorer.Helpers;
	using EvriLix.FileExplorer.ViewModels;
	using EvriLix.FileSystem.Shared.Interfaces;
	using EvriLix.FileSystem.Shared.Structure;
	using EvriLix.Logging.Enums;
	using EvriLix.Logging.Interfaces;
	using EvriLix.Shell.Messages;
	using EvriLix.UIControls.Abstract;

	/// <summary>
	/// Refreshed from user settings whenever a UserSettingsUpdatedMessage is handled.
	/// </summary>
	[AppScope(Scope.Application, true, AppUsing.None)]
	public class DragDropService : IDragDropService, IHandle<UserSettingsUpdatedMessage>
	{
		/// <summary>
		/// Private data format key under which internal drags store their IDragItem array; its
		/// presence tells internal drags apart from shell file drops.
		/// </summary>
		public const string DRAGGED_INSIDE_EXPLORER_FORMAT = "draggedInsideExplorer";

		private readonly IMelranexLogger _logger;
		private readonly IEventAggregator _eventAggregator;
		private readonly IMessageDialogService _messageDialogService;
		private readonly IFileCopyPasteService _fileCopyPasteService;
		private readonly ILockerDialogService _lockerDialogService;
		private readonly IFileImporterService _fileImporterService;
		private readonly ICurrentContainer _currentContainer;
		private readonly IUserSettingsManager _userSettingsManager;
		/// <summary>
		/// Threshold on each axis separately, not on straight-line distance.
		/// </summary>
		private const double MIN_DRAG_DISTANCE_PX = 5;
		/// <summary>
		/// Null when no press was recorded or the context menu was open, which prevents a drag from
		/// starting.
		/// </summary>
		private Point? _dragStartPoint;
		private bool _isMenuOpened;
		private DragDropAdorner _adorner;
		private Point? _adornerOriginPoint;
		/// <summary>
		/// Sticky flag: once set it stays true until ResetMouseMovedFarEnough is called.
		/// </summary>
		private bool _mouseMovedFarEnough;

		public FileExplorerViewMode ViewMode { get; set; }

		public DragDropService(
			IEventAggregator eventAggregator,
			IMessageDialogService messageDialogService,
			IFileImporterService fileImporterService,
			IFileCopyPasteService fileCopyPasteService,
			ILockerDialogService lockerDialogService,
			ICurrentContainer currentContainer,
			IUserSettingsManager userSettingsManager,
			IMelranexLogger logger)
		{
			_eventAggregator = eventAggregator;
			_messageDialogService = messageDialogService;
			_fileImporterService = fileImporterService;
			_fileCopyPasteService = fileCopyPasteService;
			_lockerDialogService = lockerDialogService;
			_currentContainer = currentContainer;
			_userSettingsManager = userSettingsManager;
			_logger = logger;
		}

		public Task HandleAsync(UserSettingsUpdatedMessage message, CancellationToken cancellationToken)
		{
			ViewMode = _userSettingsManager.GetViewMode();

			return Task.CompletedTask;
		}

		public IDataObject CreateDropData(IDragItem[] items)
		{
			return new DataObject(DRAGGED_INSIDE_EXPLORER_FORMAT, items);
		}

		public bool TryGetExplorerItemsFromData(IDataObject data, out ExplorerItem[] explorerItems)
		{
			// Starts out as an empty array so callers get a non-null value even on failure;
			// returns true for any internal drag, even when none of its items are ExplorerItem.
			explorerItems = Array.Empty<ExplorerItem>();
			var collection = data.GetData(DRAGGED_INSIDE_EXPLORER_FORMAT) as IEnumerable<IDragItem>;

			if (collection == null) return false;

			explorerItems = collection.OfType<ExplorerItem>().ToArray();
			return true;
		}

		public void SetContextMenuStatus(bool isMenuOpened)
		{
			_isMenuOpened = isMenuOpened;
		}

		public void SetDragStartPoint(MouseButtonEventArgs e)
		{
			_dragStartPoint = null;
			// Uses the same null reference as HasMouseMovedFarEnough, so both positions are
			// measured in one coordinate space.
			if (e != null && !_isMenuOpened) _dragStartPoint = e.GetPosition(null);
		}

		public void SetAdornerOriginPoint(Point origin)
		{
			_adornerOriginPoint = origin;
		}

		public void ClearAdornerOriginPoint()
		{
			_adornerOriginPoint = null;
		}

		public void CreateDragDropAdorner(UIElement adornedElement, IDragItem[] items, Point originPoint, UIElement draggedElement)
		{
			// Prefers the origin stored by SetAdornerOriginPoint over the one passed in, then maps
			// it onto the ghost's size.
			var rescaledOffset = RescaleOffset(_adornerOriginPoint ?? originPoint, DragDropAdorner.GhostSize, draggedElement.RenderSize);
			_adorner = new DragDropAdorner(adornedElement, items, rescaledOffset);
			GetAdornerLayer(adornedElement)?.Add(_adorner);
		}

		protected static AdornerLayer GetAdornerLayer(UIElement element)
		{
			// An AdornerDecorator supplies its own layer; other elements search upward for one,
			// and if none is found nothing is added or removed.
			return (element as AdornerDecorator)?.AdornerLayer ?? AdornerLayer.GetAdornerLayer(element);
		}

		/// <summary>
		/// X scales in proportion to the width; Y is centred by half the height difference.
		/// Example: location (50,10), ghost 100x40, item 200x20 gives x = 50*100/200 = 25 and y =
		/// 10 + (40-20)/2 = 20.
		/// </summary>
		private Point RescaleOffset(Point location, Size ghostSize, Size itemSize)
		{
			var x = location.X * ghostSize.Width / itemSize.Width;
			var y = location.Y + ((ghostSize.Height - itemSize.Height) / 2);
			return new Point(x, y);
		}

		public void UpdateDragDropAdorner()
		{
			_adorner?.UpdatePosition();
		}

		public void RemoveDragDropAdorner()
		{
			GetAdornerLayer(_adorner.AdornedElement)?.Remove(_adorner);
		}

		public bool CheckIfMouseMovedFarEnough(MouseEventArgs e)
		{
			// The flag is only raised when the helper's IsInValidDragOrigin check returns false
			// for this event and the threshold is passed; otherwise the earlier value is returned
			// unchanged.
			if (!ExplorerUIOperationsHelper.IsInValidDragOrigin(e) &&
				HasMouseMovedFarEnough(e))
			{
				_mouseMovedFarEnough = true;
			}

			return _mouseMovedFarEnough;
		}

		public void ResetMouseMovedFarEnough()
		{
			_mouseMovedFarEnough = false;
		}

		private bool HasMouseMovedFarEnough(MouseEventArgs e)
		{
			// Requires the left button to be held and a recorded start point. Example: start
			// (100,100), now (103,107) gives diff (-3,-7); |Y| = 7 > 5, so true.
			if (e.LeftButton == MouseButtonState.Pressed && _dragStartPoint != null)
			{
				var diff = _dragStartPoint.Value - e.GetPosition(null);
				return Math.Abs(diff.X) > MIN_DRAG_DISTANCE_PX || Math.Abs(diff.Y) > MIN_DRAG_DISTANCE_PX;
			}

			return false;
		}

		public void SetDragDropEffect(DragEventArgs e, DragDropEffects defaultEffect)
		{
			e.Effects = defaultEffect;
			// Control is checked last, so holding both Shift and Control gives Copy.
			if ((e.KeyStates & DragDropKeyStates.ShiftKey) == DragDropKeyStates.ShiftKey)
				e.Effects = DragDropEffects.Move;
			if ((e.KeyStates & DragDropKeyStates.ControlKey) == DragDropKeyStates.ControlKey)
				e.Effects = DragDropEffects.Copy;
		}

		public void ClearItemDropTarget(IDropTarget dropTarget, DragEventArgs e)
		{
			dropTarget.IsDropTarget = false;
		}

		public async Task ItemsDropped(IDropTargetItem targetItem, DragEventArgs e)
		{
			ClearItemDropTarget(targetItem, e);

			// Rejects drops carrying neither the internal format nor a shell file list, marking
			// them with no effect.
			if (!IsDropSourceValid(e))
			{
				e.Effects = DragDropEffects.None;
				return;
			}

			e.Handled = true;

			// Non-folder targets are marked handled but receive nothing.
			if (!(targetItem.Item is Folder targetFolder)) return;
			await ItemsDropped(targetFolder, e);
		}

		public async Task ItemsDropped(Folder targetFolder, DragEventArgs e)
		{
			// Stays null until the copy or move choice is known; the catch block then reports a
			// failure as Copy unless the choice was Move.
			bool? isCopying = null;
			try
			{
				if (TryGetDroppedItems(e.Data, out var source))
				{
					// Read-only sources always force a copy; otherwise Control copies and anything
					// else moves.
					isCopying = IsCopyBehaviour(source, e);
					if (!await HandleInLockerDrop(targetFolder, source, isCopying.Value))
						e.Effects = DragDropEffects.None;
				}
				else if (e.Data.GetDataPresent(DataFormats.FileDrop))
				{
					var data = e.Data.GetData(DataFormats.FileDrop);

					if (data is string[] paths)
					{
						await _eventAggregator.PublishOnUIThreadAsync(new BringToFrontMessage(false));

						// The whole drop is refused with a warning if any path is, lies inside, or
						// contains a locker.
						if (paths.Any(x => x.IsOrIsInsideOrContainsLocker()))
						{
							_messageDialogService.ShowWarningMessage(
								Strings.TheItemsAlreadyEncrypted, Strings.EvriLixTitle);
							return;
						}

						isCopying = await CheckDroppingPreference(e.KeyStates);
						// Null means the user dismissed the choice, so nothing is imported and the
						// event is left unhandled.
						if (isCopying == null) return;

						await HandleOutOfLockerDrop(targetFolder, paths, isCopying.Value);
					}
				}

				e.Handled = true;
			}
			catch (Exception ex)
			{
				_logger.Error("Failed to drag and drop file to file explorer", ex, MelranexLoggerScope.Noop);
				_fileImporterService.HandleFileOperationException(
					ex,
					isCopying == false
						? FileCopyMoveAction.Move
						: FileCopyMoveAction.Copy);
			}
		}

		private bool IsCopyBehaviour(FileExplorerItem[] source, DragEventArgs e)
		{
			return IsDroppedAnyReadOnlyItems(source)
				|| IsCopyKeyModifierPressedDown(e.KeyStates, false);
		}

		private bool IsDroppedAnyReadOnlyItems(FileExplorerItem[] source)
		{
			return source.Any(s => s.IsReadOnly);
		}

		public async Task<bool> HandleInLockerDrop(Folder targetFolder, FileExplorerItem[] sourceFiles, bool isCopying)
		{
			// One invalid source cancels the whole drop: an item dropped onto itself, into the
			// folder it is already in, or a container whose sync status is in
			// OperationsDeniedIncludeMixed.
			var anyInvalid = sourceFiles.Any(
				x => x.Item.Path.EqualsIgnoringCase(targetFolder.Path) ||
					targetFolder.Path.EqualsIgnoringCase(x.Item.Parent?.Path)
				|| (x.Item.IsContainer && Constants.OperationsDeniedIncludeMixed.Contains(x.SyncStatus)));

			if (anyInvalid)
				return false;

			if (isCopying)
			{
				// Copying leaves out items whose locker entry is missing from the file system;
				// moving passes every source through.
				var items = sourceFiles
					.Where(i => i.SyncStatus != FileStatus.LockerItemMissingFromFileSystem)
					.Select(x => Folder.Create(x.Item.Path))
					.ToArray();

				await _fileCopyPasteService.CopyItemsWithProgress(
					items,
					new Folder(targetFolder.Path));
			}
			else
			{
				var items = sourceFiles.SelectToArray(x => Folder.Create(x.Item.Path));

				await _fileCopyPasteService.MoveItemsWithProgress(
					items,
					new Folder(targetFolder.Path));

			}

			return true;
		}

		public async Task<bool> HandleOutOfLockerDrop(Folder targetFolder, string[] paths, bool isCopying)
		{
			// Paths that no longer exist as a file or directory are dropped silently.
			var items = paths
				.Where(p => IO.DirectoryExists(p) || IO.FileExists(p))
				.Select(p => Folder.Create(p))
				.ToArray();

			var importFilesResult = await _fileImporterService.ImportFiles(
				targetFolder,
				items,
				isCopying ? FileCopyMoveAction.Copy : FileCopyMoveAction.Move,
				FileActionType.AddingFileDragDrop);

			// Published whether or not the import completed.
			await _eventAggregator.PublishOnUIThreadAsync(new FileImportBatchFinishedMessage());

			return importFilesResult == FileActionStatus.Completed;
		}

		public bool IsDropSourceValid(DragEventArgs e)
		{
			return e.Data.GetDataPresent(DRAGGED_INSIDE_EXPLORER_FORMAT)
				|| e.Data.GetDataPresent(DataFormats.FileDrop);
		}

		public bool IsDropTargetValid(IDropTargetItem dropTarget, IDataObject data)
		{
			if (dropTarget.Item.IsContainer && TryGetDroppedItems(data, out var items))
			{
				return !items.Any(i => i.Item.IsContainer && Constants.OperationsDeniedIncludeMixed.Contains(i.SyncStatus));
			}

			return true;
		}

		public bool AreDropItemsValid(IDataObject data)
		{
			return data.GetData(DRAGGED_INSIDE_EXPLORER_FORMAT) is IEnumerable<IDragItem>;
		}

		/// <summary>
		/// Returns false both when the internal format is missing and when it holds no
		/// FileExplorerItem; in the second case items is an empty array, not null.
		/// </summary>
		private bool TryGetDroppedItems(IDataObject data, out FileExplorerItem[] items)
		{
			var source = data.GetData(DRAGGED_INSIDE_EXPLORER_FORMAT) as IEnumerable<IDragItem>;

			if (source == null)
			{
				items = null;
				return false;
			}

			items = source.OfType<FileExplorerItem>().ToArray();
			return items.Any();
		}

		public async Task<bool?> CheckDroppingPreference(DragDropKeyStates keyState)
		{
			switch (await GetDroppingPreference(keyState))
			{
				case CopyOrMoveAction.Copy: return true;
				case CopyOrMoveAction.Move: return false;
				default: return null;
			}
		}

		public async Task<CopyOrMoveAction> GetDroppingPreference(DragDropKeyStates keyState)
		{
			// Matches only when the key state equals exactly one of these flags; any other
			// combination falls through to the dialog.
			switch (keyState)
			{
				case DragDropKeyStates.ShiftKey: return CopyOrMoveAction.Move;
				case DragDropKeyStates.ControlKey: return CopyOrMoveAction.Copy;
				default: return await AlertAboutCopyAction();
			}
		}

		private async Task<CopyOrMoveAction> AlertAboutCopyAction()
		{
			await _eventAggregator.PublishOnUIThreadAsync(new BringToFrontMessage(false));
			// Only a Yes answer gives Copy; any other answer gives None, never Move, so the caller
			// cancels the drop.
			return (await _lockerDialogService.ShowCopyOrMoveAlert(_currentContainer.IsCloudLocker)) == System.Windows.Forms.DialogResult.Yes
				? CopyOrMoveAction.Copy
				: CopyOrMoveAction.None;
		}

		public bool IsCopyKeyModifierPressedDown(DragDropKeyStates keyState, bool defaultValue)
		{
			switch (keyState)
			{
				// Uses the same exact-match rule as GetDroppingPreference; combined or other key
				// states return defaultValue.
				case DragDropKeyStates.ShiftKey: return false;
				case DragDropKeyStates.ControlKey: return true;
			}
			return defaultValue;
		}
	}
}
