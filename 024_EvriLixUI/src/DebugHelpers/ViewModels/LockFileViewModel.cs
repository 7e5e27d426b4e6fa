/*
 * Holds chosen files open with chosen access and share modes, so other code can be tried against
 * files that are locked. Each lock is a hidden PowerShell child that opens a FileStream, prints
 * "locked" and then waits on Read-Host, so the handle lasts as long as the process does. Lock
 * records each child in LockedFiles. Unlock, UnlockAll and Closed kill those children to release
 * the handles.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Data;
using EvriLix.UI.Core;
using WinRT.Interop;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;

namespace EvriLix.UI.DebugHelpers.ViewModels;

public partial class LockFileViewModel(ISyncRootPathProvider pathProvider) : BaseViewModel
{
    /// <summary>
    /// Every FileShare value, for choosing the share mode used by Lock.
    /// </summary>
    public Array FileShareValues => Enum.GetValues(typeof(FileShare));

    public Array DesiredAccessValues => Enum.GetValues(typeof(DesiredAccess));

    /// <summary>
    /// Left unset, this is FileShare.None, so the child denies every other open of the file.
    /// </summary>
    [ObservableProperty]
    private FileShare _fileShare;

    [ObservableProperty]
    private string _filePath = "";

    [ObservableProperty]
    private DesiredAccess _desiredAccess = DesiredAccess.None;

    /// <summary>
    /// Ties a locked path to the process that holds its handle; killing that process releases the
    /// lock.
    /// </summary>
    public record LockedFile
    {
        public required string Path { get; init; }

        public required FileShare Share { get; init; }

        public required DesiredAccess Access { get; init; }

        public required Process Process { get; init; }
    }

    public ObservableCollection<LockedFile> LockedFiles { get; } = new();

    [RelayCommand]
    public async Task Loaded()
    {
        // Starts from the sync root path, so a single path is ready to lock.
        FilePath = pathProvider.GetRootPath();
    }

    [RelayCommand]
    public async Task Closed()
    {
        // Kills every child on close so no hidden PowerShell keeps a file open afterwards.
        await UnlockAll();
    }

    [RelayCommand]
    public async Task ShowFilePicker()
    {
        var picker = new Windows.Storage.Pickers.FileOpenPicker()
        {
            ViewMode = Windows.Storage.Pickers.PickerViewMode.List,
            SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.Desktop,
            FileTypeFilter = { "*" }
        };

        // A WinRT picker used from a WPF window has no owner until it is given the main window's
        // handle.
        nint windowHandle = new System.Windows.Interop.WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;
        InitializeWithWindow.Initialize(picker, windowHandle);

        var files = await picker.PickMultipleFilesAsync();
        // Joining with the separator Lock splits on lets several files be locked at once, for
        // example "C:\a.txt;C:\b.txt" gives two children.
        FilePath = string.Join(Path.PathSeparator, files.Select(f => f.Path));
    }

    [RelayCommand]
    public async Task Lock()
    {
        try
        {
            // The child's FileStream takes file rights, and at least one: generic read and write
            // become the file rights they stand for, and no access becomes reading the attributes;
            // the other values are file rights already.
            var rights = DesiredAccess switch
            {
                DesiredAccess.Read => FileSystemRights.Read,
                DesiredAccess.Write => FileSystemRights.Write,
                DesiredAccess.None => FileSystemRights.ReadAttributes,
                _ => (FileSystemRights)DesiredAccess,
            };

            // Each path gets its own child process and its own entry.
            foreach (string path in FilePath.Split(Path.PathSeparator))
            {
                // Doubling single quotes keeps a path such as O'Brien.txt intact inside the
                // single-quoted PowerShell string. Rights go in as a number (DesiredAccess.None
                // becomes 128 for ReadAttributes), and FileShare goes in as its name.
                var ps = Process.Start(new ProcessStartInfo
                {
                    FileName = "powershell.exe",
                    Arguments =
                        $"-Command \"if ([System.IO.FileStream]::new('{path.Replace("'", "''")}', 'Open', [System.Security.AccessControl.FileSystemRights]{(int)rights}, '{FileShare}', 4096, 'None')) {{ 'locked'; Read-Host }}\"",
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                });

                // Process.Start can return null, which here is reported through the catch below.
                ArgumentNullException.ThrowIfNull(ps, nameof(ps));

                // The child prints "locked" once the file is open; if its output ends first, the
                // open failed.
                string? line;
                while ((line = await ps.StandardOutput.ReadLineAsync()) is not null && line != "locked")
                {
                }

                if (line is null) // crashed
                {
                    // Output is redirected so the parent can tell when the file is open, and so
                    // that a child that has already ended can show why it failed.
                    System.Windows.MessageBox.Show(ps.StandardOutput.ReadToEnd(), "Failed to lock", MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }
                else
                {
                    // Records the chosen DesiredAccess rather than the mapped rights.
                    var file = new LockedFile
                    {
                        Path = path,
                        Access = DesiredAccess,
                        Share = FileShare,
                        Process = ps,
                    };

                    LockedFiles.Add(file);
                }
            }
        }
        catch (Exception e)
        {
            // An exception stops the loop, so later paths stay unlocked while earlier entries stay
            // listed.
            System.Windows.MessageBox.Show(e.ToString(), "Failed to lock", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    [RelayCommand]
    public async Task UnlockAll()
    {
        try
        {
            foreach (var file in LockedFiles)
            {
                // Killing the child closes its FileStream handle.
                file.Process.Kill();
                file.Process.Dispose();
            }

            // If a Kill throws, this is skipped and every entry stays listed, including those
            // already killed.
            LockedFiles.Clear();
        }
        catch (Exception e)
        {
            System.Windows.MessageBox.Show(e.ToString(), "Failed to unlock all", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    [RelayCommand]
    public async Task Unlock(LockedFile file)
    {
        try
        {
            // Removing first drops the entry even if Kill then throws.
            LockedFiles.Remove(file);
            file.Process.Kill();
            file.Process.Dispose();
        }
        catch (Exception e)
        {
            System.Windows.MessageBox.Show(e.ToString(), "Failed to unlock", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
