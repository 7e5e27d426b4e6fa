/*
 * Extracts a thumbnail for a file or folder through the Windows shell's IExtractImage interface.
 * It starts at the desktop IShellFolder and parses the target's parent directory into a PIDL. It
 * then binds to that directory as an IShellFolder and enumerates the directory's children one at a
 * time. For the child whose file name matches the target, it requests an IExtractImage and copies
 * the returned HBITMAP into a Bitmap. Each step releases the COM object or frees the PIDL it
 * obtained in its own finally block, so cleanup runs in reverse order of acquisition. The result
 * lives in _thumbnail, which this instance owns and disposes unless the static helpers detach it
 * first.
 */
#region usings

using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using EvriLix.SystemBase.WinApi;
using EvriLix.SystemBase.WinApi.Data;
using EvriLix.SystemBase.WinApi.Interfaces;

#endregion

namespace EvriLix.FileSystem.Shared.Icons
{
    public class ShellExtractImage : IDisposable
    {
        /// <summary>
        /// Next is asked for one PIDL per call, so each is freed before the next is fetched.
        /// </summary>
        private const int    ENUMERATE_ELEMENTS_PER_STEP = 1;
        /// <summary>
        /// Capacity of the path buffers passed to GetLocation and SHGetPathFromIDList.
        /// </summary>
        private const int    MAX_PATH                    = 260;
        /// <summary>
        /// Used both as the requested colour depth and as the initial flags value for GetLocation.
        /// </summary>
        private const int    PREFERRED_COLOUR_DEPTH      = 32;

        /// <summary>
        /// IID passed to BindToObject to get the parsed directory back as an IShellFolder.
        /// </summary>
        private static readonly Guid _iidShellFolder   = new Guid("000214E6-0000-0000-C000-000000000046");
        /// <summary>
        /// IID passed to GetUIObjectOf to request the extractor for a single child item.
        /// </summary>
        private static readonly Guid _iidExtractImage = new Guid("BB2E617C-0920-11d1-9A0B-00C04FC2D6C1");

        private bool _disposed;

        /// <summary>
        /// Requested size when no other size is set: 96 by 96 pixels.
        /// </summary>
        private Size    _desiredSize = new Size(96, 96);
        /// <summary>
        /// Replaced on every ExtractImage call and disposed by Dispose.
        /// </summary>
        private Bitmap  _thumbnail;

        private ShellAllocator _allocator;

        #region Properties

        public Bitmap Thumbnail => _thumbnail;

        protected ShellAllocator Allocator
        {
            // Created on first use and kept until Dispose; it frees the PIDLs that the shell hands
            // out.
            get { return _allocator ??= EvriLix.SystemBase.WinApi.ShellAllocator.Create();}
        }

        public Size DesiredSize
        {
            get { return _desiredSize; }
            set { _desiredSize = value; }
        }

        #endregion

        /// <summary>
        /// Reaches Dispose only for instances that were never disposed, because Dispose suppresses
        /// finalization.
        /// </summary>
        ~ShellExtractImage()
        {
            Dispose();
        }

        /// <summary>
        /// Clearing _thumbnail before the using block ends keeps Dispose from disposing the
        /// returned bitmap, so the caller becomes its owner.
        /// </summary>
        public static Bitmap GetThumbnail(string fileName)
        {
            using (var thumbnailProvider = new ShellExtractImage())
            {
                var thumbnail = thumbnailProvider.ExtractImage(fileName);
                thumbnailProvider._thumbnail = null;
                return thumbnail;
            }
        }

        /// <summary>
        /// The numeric value of imageSize is used for both width and height, so the request is
        /// always square.
        /// </summary>
        public static Bitmap GetThumbnail(string fileName, ShellImageSize imageSize)
        {
            using (var thumbnailProvider = new ShellExtractImage())
            {
                thumbnailProvider.DesiredSize = new Size((int)imageSize, (int)imageSize);
                var thumbnail = thumbnailProvider.ExtractImage(fileName);
                thumbnailProvider._thumbnail = null;
                return thumbnail;
            }
        }

        public Bitmap ExtractImage(string fileName)
        {
            // Null and empty names are both reported as ArgumentNullException.
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentNullException("fileName");

            // Directories are accepted as well as files, because enumeration includes folder
            // children.
            if (!File.Exists(fileName)
            &&  !Directory.Exists(fileName))
                throw new FileNotFoundException("The file '" + fileName + "' does not exist", fileName);

            // Drops the previous result, so a failed extraction returns null rather than the last
            // image.
            if (_thumbnail != null)
            {
                _thumbnail.Dispose();
                _thumbnail = null;
            }

            // Fills _thumbnail as a side effect; it stays null if any shell step fails.
            GetThumbnailFromShellFolder(fileName);

            return _thumbnail;
        }
        
        private void GetThumbnailFromShellFolder(string fileName)
        {
            var shellFolder = GetShellFolder();
            
            if (shellFolder == null)
                return;

            try
            {
                // These values are only handed on to ParseDisplayName by reference; this method
                // does not read them afterwards.
                var parseSuccessful = 0;
                var attributes = 0;

                RetrieveThumbnailsFromShellFolder(fileName, shellFolder, parseSuccessful, attributes);
            }
            finally
            {
                Marshal.ReleaseComObject(shellFolder);
            }
        }
        
        private void RetrieveThumbnailsFromShellFolder(string fileName, IShellFolder folder, int cParsed, int pdwAttrib)
        {
            var pidlMain = IntPtr.Zero;
            // Only the parent directory is parsed, because the file itself is found later by
            // enumeration. For C:\Docs\a.docx, the desktop folder parses C:\Docs.
            var directory = Path.GetDirectoryName(fileName);

            folder.ParseDisplayName(IntPtr.Zero, IntPtr.Zero, directory, ref cParsed,
                                    ref pidlMain, ref pdwAttrib);

            // A zero PIDL means the directory could not be parsed, and nothing is extracted.
            if (pidlMain == IntPtr.Zero)
                return;

            try
            {
                ProcessShellFolderThumbnails(fileName, folder, pidlMain);
            }
            finally
            {
                // Runs after ProcessShellFolderThumbnails has released the bound folder, so the
                // PIDL outlives every use of it.
                Allocator.Free(pidlMain);
            }
        }
        
        private void ProcessShellFolderThumbnails(string fileName, IShellFolder folder, IntPtr pidlMain)
        {
            var iidShellFolder = _iidShellFolder;
            IShellFolder item = null;

            // Binding turns the directory PIDL into a folder object whose children can be listed.
            folder.BindToObject(pidlMain, IntPtr.Zero, ref iidShellFolder, ref item);

            if (item == null)
                return;

            try
            {
                ProcessShellItemObjects(fileName, item);
            }
            finally
            {
                Marshal.ReleaseComObject(item);
            }
        }
        
        private void ProcessShellItemObjects(string fileName, IShellFolder item)
        {
            // Folders are included so that a directory target can also be matched by name.
            var shellItemFlags = ESHCONTF.SHCONTF_FOLDERS | ESHCONTF.SHCONTF_NONFOLDERS;
            IEnumIDList idEnum = null;

            item.EnumObjects(IntPtr.Zero, shellItemFlags, ref idEnum);

            if (idEnum == null)
                return;

            try
            {
                EnumerateItemImages(fileName, idEnum, item);
            }
            finally
            {
                Marshal.ReleaseComObject(idEnum);
            }
        }
        
        private void EnumerateItemImages(string fileName, IEnumIDList idEnum, IShellFolder item)
        {
            var complete = false;

            // The loop ends when Next returns a nonzero HRESULT, or once a child with the target's
            // name has been handled.
            while (!complete)
            {
                var pidl = IntPtr.Zero;
                var countReceived = 0;

                try
                {
                    var hr = idEnum.Next(ENUMERATE_ELEMENTS_PER_STEP, ref pidl, ref countReceived);

                    // Any nonzero result, including the end of the list, stops the loop. pidl is
                    // reset to zero before the finally block frees it.
                    if (hr != 0)
                    {
                        pidl     = IntPtr.Zero;
                        complete = true;
                        continue;
                    }

                    // Stops at the first child with a matching name, whether or not an image was
                    // produced.
                    if (TryExtractImage(fileName, pidl, item))
                        complete = true;
                }
                finally
                {
                    // Every enumerated PIDL is freed after its single use, whether or not it
                    // matched.
                    Allocator.Free(pidl);
                }
            }
        }
        
        private bool TryExtractImage(string file, IntPtr pidl, IShellFolder item)
        {
            IExtractImage ix = null;

            try
            {
                // Children with a different name return false, so enumeration continues.
                if (!IsPidlForSpecifiedFile(file, pidl))
                    return false;

                ix = GetExtractImage(pidl, item);

                // A matching item without an extractor still ends the search, and _thumbnail stays
                // null.
                if (ix == null)
                    return true;
                
                if (TryExtractImage(ix, out var img))
                    _thumbnail = img;

                return true;
            }
            finally
            {
                if (ix != null)
                    Marshal.ReleaseComObject(ix);
            }
        }

        /// <summary>
        /// Asks the extractor for an image of DesiredSize and builds a managed Bitmap from the
        /// HBITMAP. The GDI handle is deleted in finally, because the returned Bitmap holds its own
        /// copy.
        /// </summary>
        private bool TryExtractImage(IExtractImage extractImage, out Bitmap bitmap)
        {
            var hBitmap = IntPtr.Zero;
            try
            {
                var size = new EvriLix.SystemBase.WinApi.SIZE(DesiredSize.Width, DesiredSize.Height);
                var pathBuffer = new StringBuilder(MAX_PATH, MAX_PATH);
                var priority = 0;
                var requestedColourDepth = PREFERRED_COLOUR_DEPTH;
                var flags =  PREFERRED_COLOUR_DEPTH;

                // COM failures from GetLocation or Extract are swallowed here; the zero-handle
                // check below then reports the failure.
                try
                {
                    extractImage.GetLocation(pathBuffer, pathBuffer.Capacity, ref priority, ref size,
                                               requestedColourDepth, ref flags);

                    extractImage.Extract(ref hBitmap);
                }
                catch (COMException)
                {
                }

                if (hBitmap == IntPtr.Zero)
                {
                    bitmap = null;
                    return false;
                }
                
                bitmap = Image.FromHbitmap(hBitmap);

                return true;
            }
            finally
            {
                if (hBitmap != IntPtr.Zero)
                    Gdi32.DeleteObject(hBitmap);
            }
        }

        private static IExtractImage GetExtractImage(IntPtr pidl, IShellFolder item)
        {
            IUnknown ux = null;
            var reserved = 0;
            var iidExtractImage = _iidExtractImage;
            
            // Requests the extractor for exactly one child, the one identified by pidl. The
            // IUnknown result is cast, and the caller treats null as having no extractor.
            item.GetUIObjectOf(IntPtr.Zero, 1, ref pidl, ref iidExtractImage, ref reserved, ref ux);
            
            return (IExtractImage)ux;
        }

        private bool IsPidlForSpecifiedFile(string file, IntPtr pidl)
        {
            // Compares only the file-name parts, ignoring case, since the directory is fixed by
            // the folder being enumerated. A PIDL with no file-system path gives an empty name.
            return Path.GetFileName(GetPathOfPidl(pidl))
                       .Equals(Path.GetFileName(file), StringComparison.InvariantCultureIgnoreCase);
        }

        private string GetPathOfPidl(IntPtr pidl)
        {
            var path = new StringBuilder(MAX_PATH, MAX_PATH);

            // SHGetPathFromIDList returns nonzero on success; on failure, an empty string is used
            // instead.
            return Shell32.SHGetPathFromIDList(pidl, path) != 0 ? path.ToString() : string.Empty;
        }

        private IShellFolder GetShellFolder()
        {
            IShellFolder shellFolder = null;
            // The desktop folder is the root from which an absolute directory path can be parsed.
            Shell32.SHGetDesktopFolder(ref shellFolder);

            return shellFolder;
        }

        #region IDispose Implementation

        public void Dispose()
        {
            // Calls after the first one do nothing.
            if (_disposed)
                return;
            
            GC.SuppressFinalize(this);

            if (_allocator != null)
            {
                _allocator.Dispose();
                _allocator = null;
            }

            if (_thumbnail != null)
            {
                _thumbnail.Dispose();
                _thumbnail = null;
            }

            _disposed = true;
        }

        #endregion
    }
}
