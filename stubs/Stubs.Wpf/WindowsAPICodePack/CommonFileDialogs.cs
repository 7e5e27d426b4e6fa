// Stand-in for Windows API Code Pack's Microsoft.WindowsAPICodePack.Dialogs (no served package): only what 046's
// FileDialogService calls. The pickers are the Windows common item dialogs (the shell's FileOpenDialog and
// FileSaveDialog COM classes), driven through their interfaces as the Windows SDK declares them; the dialog's events
// are handed on as FolderChanging (cancelling it keeps the dialog out of that folder) and SelectionChanged.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None,
        Ok,
        Cancel
    }

    public class CommonFileDialogFolderChangeEventArgs : CancelEventArgs
    {
        public CommonFileDialogFolderChangeEventArgs(string folder)
        {
            Folder = folder;
        }

        public string Folder { get; }
    }

    public abstract class CommonFileDialog
    {
        private const int ErrorCancelled = unchecked((int)0x800704C7);

        public string Title { get; set; }
        public string InitialDirectory { get; set; }
        public string DefaultFileName { get; set; }
        public bool EnsureFileExists { get; set; }
        public bool EnsurePathExists { get; set; }
        public bool EnsureValidNames { get; set; }
        public bool RestoreDirectory { get; set; }
        public IEnumerable<string> FileNames { get; private set; } = Array.Empty<string>();
        public string FileName => FileNames.FirstOrDefault();

        public event EventHandler<CommonFileDialogFolderChangeEventArgs> FolderChanging;
        public event EventHandler SelectionChanged;

        public CommonFileDialogResult ShowDialog()
        {
            var dialog = CreateDialog();
            try
            {
                dialog.GetOptions(out var options);
                dialog.SetOptions(options | Options());
                if (Title != null)
                {
                    dialog.SetTitle(Title);
                }
                if (!string.IsNullOrEmpty(DefaultFileName))
                {
                    dialog.SetFileName(DefaultFileName);
                }
                if (!string.IsNullOrEmpty(InitialDirectory)
                    && NativeMethods.SHCreateItemFromParsingName(InitialDirectory, IntPtr.Zero, typeof(IShellItem).GUID, out var folder) == 0)
                {
                    dialog.SetFolder(folder);
                }

                dialog.Advise(new Events(this), out var cookie);
                try
                {
                    int hr = dialog.Show(NativeMethods.GetActiveWindow());
                    if (hr == ErrorCancelled)
                    {
                        FileNames = Array.Empty<string>();
                        return CommonFileDialogResult.Cancel;
                    }
                    Marshal.ThrowExceptionForHR(hr);
                    FileNames = Results(dialog);
                    return CommonFileDialogResult.Ok;
                }
                finally
                {
                    dialog.Unadvise(cookie);
                }
            }
            finally
            {
                Marshal.ReleaseComObject(dialog);
            }
        }

        private protected abstract IFileDialog CreateDialog();

        private protected virtual uint Options() =>
            Fos.ForceFileSystem
            | (EnsureFileExists ? Fos.FileMustExist : 0)
            | (EnsurePathExists ? Fos.PathMustExist : 0)
            | (EnsureValidNames ? 0 : Fos.NoValidate)
            | (RestoreDirectory ? Fos.NoChangeDir : 0);

        private protected virtual string[] Results(IFileDialog dialog)
        {
            dialog.GetResult(out var item);
            return new[] { PathOf(item) };
        }

        private static string PathOf(IShellItem item)
        {
            item.GetDisplayName(NativeMethods.SigdnFileSysPath, out var path);
            return path;
        }

        private protected static string[] PathsOf(IShellItemArray items)
        {
            items.GetCount(out var count);
            var paths = new string[count];
            for (uint i = 0; i < count; i++)
            {
                items.GetItemAt(i, out var item);
                paths[i] = PathOf(item);
            }
            return paths;
        }

        private protected static class Fos
        {
            public const uint NoChangeDir = 0x8;
            public const uint PickFolders = 0x20;
            public const uint ForceFileSystem = 0x40;
            public const uint NoValidate = 0x100;
            public const uint AllowMultiSelect = 0x200;
            public const uint PathMustExist = 0x800;
            public const uint FileMustExist = 0x1000;
        }

        /// <summary>The dialog's event sink: a folder change and a selection change reach the dialog's handlers.</summary>
        private sealed class Events : IFileDialogEvents
        {
            private const int Ok = 0;
            private const int NotImplemented = unchecked((int)0x80004001);
            private const int Refused = unchecked((int)0x80070005);
            private readonly CommonFileDialog _owner;

            public Events(CommonFileDialog owner)
            {
                _owner = owner;
            }

            public int OnFileOk(IFileDialog dialog) => Ok;

            public int OnFolderChanging(IFileDialog dialog, IShellItem folder)
            {
                var args = new CommonFileDialogFolderChangeEventArgs(PathOf(folder));
                _owner.FolderChanging?.Invoke(_owner, args);
                return args.Cancel ? Refused : Ok;
            }

            public int OnFolderChange(IFileDialog dialog) => Ok;

            public int OnSelectionChange(IFileDialog dialog)
            {
                _owner.SelectionChanged?.Invoke(_owner, EventArgs.Empty);
                return Ok;
            }

            public int OnShareViolation(IFileDialog dialog, IShellItem item, out uint response)
            {
                response = 0;
                return NotImplemented;
            }

            public int OnTypeChange(IFileDialog dialog) => Ok;

            public int OnOverwrite(IFileDialog dialog, IShellItem item, out uint response)
            {
                response = 0;
                return NotImplemented;
            }
        }
    }

    public class CommonOpenFileDialog : CommonFileDialog
    {
        public bool IsFolderPicker { get; set; }
        public bool Multiselect { get; set; }

        private protected override IFileDialog CreateDialog() => (IFileDialog)new FileOpenDialogClass();

        private protected override uint Options() =>
            base.Options() | (IsFolderPicker ? Fos.PickFolders : 0) | (Multiselect ? Fos.AllowMultiSelect : 0);

        private protected override string[] Results(IFileDialog dialog)
        {
            ((IFileOpenDialog)dialog).GetResults(out var items);
            return PathsOf(items);
        }
    }

    public class CommonSaveFileDialog : CommonFileDialog
    {
        private protected override IFileDialog CreateDialog() => (IFileDialog)new FileSaveDialogClass();
    }

    internal static class NativeMethods
    {
        internal const uint SigdnFileSysPath = 0x80058000;

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = true)]
        internal static extern int SHCreateItemFromParsingName(string path, IntPtr bindContext, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, out IShellItem item);

        [DllImport("user32.dll")]
        internal static extern IntPtr GetActiveWindow();
    }

    [ComImport, Guid("DC1C5A9C-E88A-4dde-A5A1-60F82A20AEF7")]
    internal class FileOpenDialogClass
    {
    }

    [ComImport, Guid("C0B4E2F3-BA21-4773-8DBA-26F6D76C0E7B")]
    internal class FileSaveDialogClass
    {
    }

    [ComImport, Guid("43826d1e-e718-42ee-bc55-a1e261c37bfe"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IShellItem
    {
        void BindToHandler(IntPtr bindContext, ref Guid handler, ref Guid riid, out IntPtr result);
        void GetParent(out IShellItem parent);
        void GetDisplayName(uint sigdnName, [MarshalAs(UnmanagedType.LPWStr)] out string name);
        void GetAttributes(uint mask, out uint attributes);
        void Compare(IShellItem item, uint hint, out int order);
    }

    [ComImport, Guid("b63ea76d-1f85-456f-a19c-48159efa858b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IShellItemArray
    {
        void BindToHandler(IntPtr bindContext, ref Guid handler, ref Guid riid, out IntPtr result);
        void GetPropertyStore(int flags, ref Guid riid, out IntPtr result);
        void GetPropertyDescriptionList(IntPtr keyType, ref Guid riid, out IntPtr result);
        void GetAttributes(int attributeFlags, uint mask, out uint attributes);
        void GetCount(out uint count);
        void GetItemAt(uint index, out IShellItem item);
        void EnumItems(out IntPtr enumerator);
    }

    [ComImport, Guid("42f85136-db7e-439c-85f1-e4075d135fc8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IFileDialog
    {
        [PreserveSig] int Show(IntPtr parent);
        void SetFileTypes(uint count, IntPtr filterSpecs);
        void SetFileTypeIndex(uint index);
        void GetFileTypeIndex(out uint index);
        void Advise(IFileDialogEvents events, out uint cookie);
        void Unadvise(uint cookie);
        void SetOptions(uint options);
        void GetOptions(out uint options);
        void SetDefaultFolder(IShellItem folder);
        void SetFolder(IShellItem folder);
        void GetFolder(out IShellItem folder);
        void GetCurrentSelection(out IShellItem item);
        void SetFileName([MarshalAs(UnmanagedType.LPWStr)] string name);
        void GetFileName([MarshalAs(UnmanagedType.LPWStr)] out string name);
        void SetTitle([MarshalAs(UnmanagedType.LPWStr)] string title);
        void SetOkButtonLabel([MarshalAs(UnmanagedType.LPWStr)] string text);
        void SetFileNameLabel([MarshalAs(UnmanagedType.LPWStr)] string label);
        void GetResult(out IShellItem item);
        void AddPlace(IShellItem item, int placement);
        void SetDefaultExtension([MarshalAs(UnmanagedType.LPWStr)] string extension);
        void Close(int result);
        void SetClientGuid(ref Guid guid);
        void ClearClientData();
        void SetFilter(IntPtr filter);
    }

    [ComImport, Guid("d57c7288-d4ad-4768-be02-9d969532d960"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IFileOpenDialog : IFileDialog
    {
        // The base interface's methods come first in the vtable: C# interop needs them declared again.
        [PreserveSig] new int Show(IntPtr parent);
        new void SetFileTypes(uint count, IntPtr filterSpecs);
        new void SetFileTypeIndex(uint index);
        new void GetFileTypeIndex(out uint index);
        new void Advise(IFileDialogEvents events, out uint cookie);
        new void Unadvise(uint cookie);
        new void SetOptions(uint options);
        new void GetOptions(out uint options);
        new void SetDefaultFolder(IShellItem folder);
        new void SetFolder(IShellItem folder);
        new void GetFolder(out IShellItem folder);
        new void GetCurrentSelection(out IShellItem item);
        new void SetFileName([MarshalAs(UnmanagedType.LPWStr)] string name);
        new void GetFileName([MarshalAs(UnmanagedType.LPWStr)] out string name);
        new void SetTitle([MarshalAs(UnmanagedType.LPWStr)] string title);
        new void SetOkButtonLabel([MarshalAs(UnmanagedType.LPWStr)] string text);
        new void SetFileNameLabel([MarshalAs(UnmanagedType.LPWStr)] string label);
        new void GetResult(out IShellItem item);
        new void AddPlace(IShellItem item, int placement);
        new void SetDefaultExtension([MarshalAs(UnmanagedType.LPWStr)] string extension);
        new void Close(int result);
        new void SetClientGuid(ref Guid guid);
        new void ClearClientData();
        new void SetFilter(IntPtr filter);
        void GetResults(out IShellItemArray items);
        void GetSelectedItems(out IShellItemArray items);
    }

    [ComImport, Guid("973510db-7d7f-452b-8975-74a85828d354"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IFileDialogEvents
    {
        [PreserveSig] int OnFileOk(IFileDialog dialog);
        [PreserveSig] int OnFolderChanging(IFileDialog dialog, IShellItem folder);
        [PreserveSig] int OnFolderChange(IFileDialog dialog);
        [PreserveSig] int OnSelectionChange(IFileDialog dialog);
        [PreserveSig] int OnShareViolation(IFileDialog dialog, IShellItem item, out uint response);
        [PreserveSig] int OnTypeChange(IFileDialog dialog);
        [PreserveSig] int OnOverwrite(IFileDialog dialog, IShellItem item, out uint response);
    }
}
