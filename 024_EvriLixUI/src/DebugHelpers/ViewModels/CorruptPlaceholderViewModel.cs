/*
 * A debug view model that writes deliberately malformed identity blobs into cloud-filter
 * placeholders. It can either overwrite the identity of an existing file or create a new
 * placeholder that carries the blob. The user picks a mode, paths through WinRT pickers, and a
 * corruption type whose enum depends on whether the app runs in V3 or V4 mode. Apply dispatches to
 * CorruptExisting or CreateNew, which both get their bytes from BuildCorruptIdentityBytes and hand
 * them to the raw writer. Failures surface in StatusText and a message box.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using Windows.Storage.Pickers;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Data.Enums;
using EvriLix.Shared.Data;
using EvriLix.Shared;
using EvriLix.UI.Core;
using WinRT.Interop;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace EvriLix.UI.DebugHelpers.ViewModels;

public partial class CorruptPlaceholderViewModel : BaseViewModel
{
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly IFileOperationWrapper _fileOps;
    private readonly ICloudFilterApiBase<FileIdentityV4> _cfApiV4;
    private readonly ICloudFilterApiBase<FileIdentity> _cfApiV3;
    private readonly IRawPlaceholderWriter _rawWriter;

    /// <summary>
    /// The generated OnModeChanged hook raises change notifications for the two radio-style
    /// booleans below, so the UI stays in sync with Mode.
    /// </summary>
    [ObservableProperty]
    private CorruptionMode _mode;

    /// <summary>
    /// The setters ignore false, so only a radio button being checked changes Mode; its partner
    /// being unchecked does not change it back.
    /// </summary>
    public bool IsCorruptExistingMode
    {
        get => Mode == CorruptionMode.CorruptExisting;
        set { if (value) Mode = CorruptionMode.CorruptExisting; }
    }

    public bool IsCreateNewMode
    {
        get => Mode == CorruptionMode.CreateNew;
        set { if (value) Mode = CorruptionMode.CreateNew; }
    }

    [ObservableProperty]
    private string _filePath = "";

    [ObservableProperty]
    private string _fileName = "corrupted-placeholder.txt";

    [ObservableProperty]
    private V4CorruptionType _selectedV4Type;

    [ObservableProperty]
    private V3CorruptionType _selectedV3Type;

    [ObservableProperty]
    private string _donorFilePath = "";

    [ObservableProperty]
    private string _statusText = "";

    /// <summary>
    /// Enum.GetValues builds a fresh array on every read, so bindings to these lists get the full
    /// set of members each time.
    /// </summary>
    public Array V4CorruptionTypes => Enum.GetValues(typeof(V4CorruptionType));
    public Array V3CorruptionTypes => Enum.GetValues(typeof(V3CorruptionType));

    private string? _parentDirPath = null;
    public string ParentDirPath
    {
        // The root is resolved lazily on first read. A failed lookup caches "" instead of null, so
        // it is not retried, and this first assignment raises no change notification.
        get => _parentDirPath ?? (_parentDirPath = TryGetRootPath());
        set => SetProperty(ref _parentDirPath, value);
    }

    /// <summary>
    /// The two flags are read from the mode reader on each access and are complementary: any mode
    /// other than V3 is treated as V4.
    /// </summary>
    public bool IsV4 => AppModeReader.GetAppMode() != AppRuntimeMode.V3;
    public bool IsV3 => AppModeReader.GetAppMode() == AppRuntimeMode.V3;

    /// <summary>
    /// This depends on both selected types, so both OnSelected...Changed hooks below raise its
    /// notification.
    /// </summary>
    public bool ShowDonorPicker =>
        (IsV4 && SelectedV4Type == V4CorruptionType.Duplicate) ||
        (IsV3 && SelectedV3Type == V3CorruptionType.Duplicate);

    public CorruptPlaceholderViewModel(
        ISyncRootPathProvider pathProvider,
        IFileOperationWrapper fileOps,
        ICloudFilterApiBase<FileIdentityV4> cfApiV4,
        ICloudFilterApiBase<FileIdentity> cfApiV3,
        IRawPlaceholderWriter rawWriter)
    {
        _pathProvider = pathProvider;
        _fileOps = fileOps;
        _cfApiV4 = cfApiV4;
        _cfApiV3 = cfApiV3;
        _rawWriter = rawWriter;
    }

    partial void OnModeChanged(CorruptionMode value)
    {
        OnPropertyChanged(nameof(IsCorruptExistingMode));
        OnPropertyChanged(nameof(IsCreateNewMode));
    }

    partial void OnSelectedV4TypeChanged(V4CorruptionType value)
    {
        OnPropertyChanged(nameof(ShowDonorPicker));
    }

    partial void OnSelectedV3TypeChanged(V3CorruptionType value)
    {
        OnPropertyChanged(nameof(ShowDonorPicker));
    }

    /// <summary>
    /// Any exception from the provider is swallowed, which leaves an empty parent directory that
    /// CreateNew later rejects.
    /// </summary>
    private string TryGetRootPath()
    {
        try
        {
            return _pathProvider.GetRootPath();
        }
        catch
        {
            return "";
        }
    }

    [RelayCommand]
    private async Task BrowseFile()
    {
        var picker = new FileOpenPicker
        {
            ViewMode = PickerViewMode.List,
            SuggestedStartLocation = PickerLocationId.DocumentsLibrary,
            FileTypeFilter = { "*" }
        };
        // WinRT pickers in a WPF app need an owner window, so the main window's HWND is attached
        // before showing the picker.
        var hwnd = new System.Windows.Interop.WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;
        InitializeWithWindow.Initialize(picker, hwnd);
        // This returns null when the user cancels, and the previous path is then kept.
        var file = await picker.PickSingleFileAsync();
        if (file != null)
            FilePath = file.Path;
    }

    [RelayCommand]
    private async Task BrowseDonorFile()
    {
        var picker = new FileOpenPicker
        {
            ViewMode = PickerViewMode.List,
            SuggestedStartLocation = PickerLocationId.DocumentsLibrary,
            FileTypeFilter = { "*" }
        };
        var hwnd = new System.Windows.Interop.WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;
        InitializeWithWindow.Initialize(picker, hwnd);
        var file = await picker.PickSingleFileAsync();
        if (file != null)
            DonorFilePath = file.Path;
    }

    [RelayCommand]
    private async Task BrowseParentDir()
    {
        var picker = new FolderPicker
        {
            SuggestedStartLocation = PickerLocationId.DocumentsLibrary
        };
        var hwnd = new System.Windows.Interop.WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;
        InitializeWithWindow.Initialize(picker, hwnd);
        var folder = await picker.PickSingleFolderAsync();
        if (folder != null)
            ParentDirPath = folder.Path;
    }

    /// <summary>
    /// The work runs synchronously, and a completed task is returned to satisfy the async command
    /// signature.
    /// </summary>
    [RelayCommand]
    private Task Apply()
    {
        try
        {
            if (Mode == CorruptionMode.CorruptExisting)
            {
                CorruptExisting();
            }
            else
            {
                CreateNew();
            }
            StatusText = "Done.";
        }
        catch (Exception ex)
        {
            // Validation failures thrown as InvalidOperationException by the helpers land here
            // too, both as the status line and as a full exception dump in the dialog.
            StatusText = $"Error: {ex.Message}";
            System.Windows.MessageBox.Show(ex.ToString(), "Corruption failed", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        return Task.CompletedTask;
    }

    private void CorruptExisting()
    {
        if (string.IsNullOrWhiteSpace(FilePath))
            throw new InvalidOperationException("Select a target file first.");

        // The bytes are built before the write handle opens. For UnknownNodeId this opens and
        // disposes its own handle on the same file first.
        var bytes = BuildCorruptIdentityBytes();
        var fileId = _fileOps.GetFileId(FilePath);
        // Write access is requested, with read, write and delete sharing, so other holders of the
        // file do not block the raw identity write.
        using var handle = _pathProvider.OpenHandle(
            fileId,
            DesiredAccess.GenericWrite,
            FileShare.Read | FileShare.Write | FileShare.Delete,
            true, false, true, false);

        _rawWriter.WriteRawIdentity(handle, bytes);
        // Casting to object gives the conditional a common type across the two different enums.
        StatusText = $"Corrupted `{FilePath}` with {(IsV4 ? (object)SelectedV4Type : SelectedV3Type)} ({bytes.Length} bytes)";
    }

    private void CreateNew()
    {
        if (string.IsNullOrWhiteSpace(ParentDirPath) || string.IsNullOrWhiteSpace(FileName))
            throw new InvalidOperationException("Specify parent directory and filename.");

        var bytes = BuildCorruptIdentityBytes();
        _rawWriter.CreatePlaceholderWithRawIdentity(ParentDirPath, FileName, bytes);
        StatusText = $"Created `{FileName}` in `{ParentDirPath}` with {(IsV4 ? (object)SelectedV4Type : SelectedV3Type)} ({bytes.Length} bytes)";
    }

    /// <summary>
    /// In V4 mode, V3Identity yields a V3-layout struct with fresh GUIDs and the current Unix
    /// seconds. RandomGarbage is sized to the V4 struct, so the length looks right while the
    /// content is random.
    /// </summary>
    private byte[] BuildCorruptIdentityBytes()
    {
        if (IsV4)
        {
            return SelectedV4Type switch
            {
                V4CorruptionType.V3Identity => MarshalStruct(new FileIdentity
                {
                    Id = Guid.NewGuid(),
                    LockerId = Guid.NewGuid(),
                    ModTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                }),
                V4CorruptionType.Duplicate => ReadDonorIdentityBytes(),
                V4CorruptionType.RandomGarbage => RandomBytes(Marshal.SizeOf<FileIdentityV4>()),
                V4CorruptionType.UnknownNodeId => BuildUnknownNodeIdBytes(),
                _ => throw new ArgumentOutOfRangeException(),
            };
        }

        // The V3 branch mirrors the V4 branch: it uses a V4-layout identity with a random sequence
        // and an empty mounted root, or random bytes sized to the V3 struct.
        return SelectedV3Type switch
        {
            V3CorruptionType.V4Identity => MarshalStruct(new FileIdentityV4
            {
                NodeId = Guid.NewGuid(),
                JournalId = Guid.NewGuid(),
                Sequence = Random.Shared.NextInt64(),
                MountedRootJournalId = Guid.Empty,
                MountedRootSequence = 0,
            }),
            V3CorruptionType.Duplicate => ReadDonorIdentityBytes(),
            V3CorruptionType.RandomGarbage => RandomBytes(Marshal.SizeOf<FileIdentity>()),
            _ => throw new ArgumentOutOfRangeException(),
        };
    }

    private byte[] BuildUnknownNodeIdBytes()
    {
        // Create-new has no existing file to read, so it fabricates an identity with new node and
        // journal ids and sequence 1.
        if (Mode == CorruptionMode.CreateNew)
        {
            return MarshalStruct(new FileIdentityV4
            {
                NodeId = Guid.NewGuid(),
                JournalId = Guid.NewGuid(),
                Sequence = 1,
                MountedRootJournalId = Guid.Empty,
                MountedRootSequence = 0,
            });
        }

        var fileId = _fileOps.GetFileId(FilePath);
        // The handle opens with the enum's default access rather than GenericWrite, because here
        // the file is only queried for its placeholder info.
        using var handle = _pathProvider.OpenHandle(
            fileId,
            default(DesiredAccess),
            FileShare.Read | FileShare.Write | FileShare.Delete,
            true, false, true, false);
        // A null result means the file is not a placeholder, which aborts with a message.
        var basicInfo = _cfApiV4.GetBasicPlaceholderInfo(handle)
            ?? throw new InvalidOperationException("File is not a placeholder or has no identity.");
        var identity = basicInfo.FileIdentity;
        // FileIdentity is a struct (MarshalStruct requires one), so this changes a local copy.
        // Only the node id differs, while the journal id and sequence stay the target's own.
        identity.NodeId = Guid.NewGuid();
        return MarshalStruct(identity);
    }

    /// <summary>
    /// This copies the donor's identity verbatim, using the API for the current mode, so the target
    /// ends up with the same identity as the donor.
    /// </summary>
    private byte[] ReadDonorIdentityBytes()
    {
        if (string.IsNullOrWhiteSpace(DonorFilePath))
            throw new InvalidOperationException("Select a donor file for Duplicate corruption.");

        var fileId = _fileOps.GetFileId(DonorFilePath);
        using var handle = _pathProvider.OpenHandle(
            fileId,
            default(DesiredAccess),
            FileShare.Read | FileShare.Write | FileShare.Delete,
            true, false, true, false);

        if (IsV4)
        {
            var donor = _cfApiV4.GetBasicPlaceholderInfo(handle)
                ?? throw new InvalidOperationException("Donor file is not a V4 placeholder.");
            return MarshalStruct(donor.FileIdentity);
        }
        else
        {
            var donor = _cfApiV3.GetBasicPlaceholderInfo(handle)
                ?? throw new InvalidOperationException("Donor file is not a V3 placeholder.");
            return MarshalStruct(donor.FileIdentity);
        }
    }

    /// <summary>
    /// The blob length is the marshaled size, which can differ from the managed size.
    /// StructureToPtr is called with fDeleteOld false because the unmanaged buffer is fresh, and
    /// the finally block frees it even if marshaling throws.
    /// </summary>
    private static byte[] MarshalStruct<T>(T value) where T : struct
    {
        int size = Marshal.SizeOf<T>();
        var bytes = new byte[size];
        IntPtr ptr = Marshal.AllocHGlobal(size);
        try
        {
            Marshal.StructureToPtr(value, ptr, false);
            Marshal.Copy(ptr, bytes, 0, size);
        }
        finally
        {
            Marshal.FreeHGlobal(ptr);
        }
        return bytes;
    }

    /// <summary>
    /// Random.Shared fills the buffer with non-cryptographic random bytes of exactly the requested
    /// length.
    /// </summary>
    private static byte[] RandomBytes(int count)
    {
        var bytes = new byte[count];
        Random.Shared.NextBytes(bytes);
        return bytes;
    }
}
