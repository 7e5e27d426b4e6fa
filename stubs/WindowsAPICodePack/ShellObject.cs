// Stand-in for Windows API Code Pack's Microsoft.WindowsAPICodePack.Shell (no served package): only what 046's
// SelectedItemInfoViewModel calls. A ShellObject reads an item's shell properties (image dimensions, media duration,
// video frame size) through the Windows property system (SHGetPropertyStoreFromParsingName, IPropertyStore.GetValue).
using System;
using System.Runtime.InteropServices;

namespace Microsoft.WindowsAPICodePack.Shell
{
    /// <summary>A shell item opened by its parsing name (a file system path); disposing releases its property store.</summary>
    public class ShellObject : IDisposable
    {
        private IPropertyStore _store;

        private ShellObject(IPropertyStore store)
        {
            _store = store;
            Properties = new ShellObjectProperties(this);
        }

        public ShellObjectProperties Properties { get; }

        /// <summary>Opens the item; throws when the shell cannot parse or open it.</summary>
        public static ShellObject FromParsingName(string parsingName)
        {
            Guid iid = typeof(IPropertyStore).GUID;
            Marshal.ThrowExceptionForHR(SHGetPropertyStoreFromParsingName(parsingName, IntPtr.Zero, 0, ref iid, out IPropertyStore store));
            return new ShellObject(store);
        }

        /// <summary>The property's value, or null when the item has none or it is of another type.</summary>
        internal object GetValue(Guid formatId, uint propertyId)
        {
            var key = new PropertyKey { FormatId = formatId, PropertyId = propertyId };
            var value = new PropVariant();
            try
            {
                _store.GetValue(ref key, out value);
                return value.Type switch
                {
                    31 => Marshal.PtrToStringUni(value.Pointer), // VT_LPWSTR
                    21 => value.UInt64, // VT_UI8
                    19 => value.UInt32, // VT_UI4
                    _ => null,
                };
            }
            finally
            {
                PropVariantClear(ref value);
            }
        }

        public void Dispose()
        {
            if (_store != null)
            {
                Marshal.ReleaseComObject(_store);
                _store = null;
            }
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHGetPropertyStoreFromParsingName(string pszPath, IntPtr pbc, int flags, ref Guid riid, out IPropertyStore ppv);

        [DllImport("ole32.dll")]
        private static extern int PropVariantClear(ref PropVariant pvar);

        [StructLayout(LayoutKind.Sequential)]
        private struct PropertyKey
        {
            public Guid FormatId;
            public uint PropertyId;
        }

        [StructLayout(LayoutKind.Explicit, Size = 24)]
        private struct PropVariant
        {
            [FieldOffset(0)] public ushort Type;
            [FieldOffset(8)] public IntPtr Pointer;
            [FieldOffset(8)] public ulong UInt64;
            [FieldOffset(8)] public uint UInt32;
        }

        [ComImport, Guid("886D8EEB-8CF2-4446-8D02-CDBA1DBDCF99"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IPropertyStore
        {
            void GetCount(out uint count);
            void GetAt(uint index, out PropertyKey key);
            void GetValue(ref PropertyKey key, out PropVariant value);
        }
    }

    public class ShellObjectProperties
    {
        internal ShellObjectProperties(ShellObject item) => System = new PropertySystem.ShellProperties.PropertySystem(item);

        public PropertySystem.ShellProperties.PropertySystem System { get; }
    }
}

namespace Microsoft.WindowsAPICodePack.Shell.PropertySystem.ShellProperties
{
    /// <summary>The System.* property groups that are read.</summary>
    public class PropertySystem
    {
        // The format ids of the Windows SDK's PKEY_Image_*, PKEY_Media_* and PKEY_Video_* keys (propkey.h).
        private static readonly Guid ImageFormat = new Guid("6444048F-4C8B-11D1-8B70-080036B11A03");
        private static readonly Guid MediaFormat = new Guid("64440490-4C8B-11D1-8B70-080036B11A03");
        private static readonly Guid VideoFormat = new Guid("64440491-4C8B-11D1-8B70-080036B11A03");

        internal PropertySystem(ShellObject item)
        {
            Image = new PropertySystemImage { Dimensions = new ShellProperty<string>(() => item.GetValue(ImageFormat, 13) as string) };
            Media = new PropertySystemMedia { Duration = new ShellProperty<ulong?>(() => item.GetValue(MediaFormat, 3) as ulong?) };
            Video = new PropertySystemVideo
            {
                FrameWidth = new ShellProperty<uint?>(() => item.GetValue(VideoFormat, 3) as uint?),
                FrameHeight = new ShellProperty<uint?>(() => item.GetValue(VideoFormat, 4) as uint?),
            };
        }

        public PropertySystemImage Image { get; }
        public PropertySystemMedia Media { get; }
        public PropertySystemVideo Video { get; }
    }

    public class PropertySystemImage
    {
        public ShellProperty<string> Dimensions { get; init; }
    }

    public class PropertySystemMedia
    {
        public ShellProperty<ulong?> Duration { get; init; }
    }

    public class PropertySystemVideo
    {
        public ShellProperty<uint?> FrameWidth { get; init; }
        public ShellProperty<uint?> FrameHeight { get; init; }
    }

    /// <summary>One property, read from the item each time Value is asked for.</summary>
    public class ShellProperty<T>
    {
        private readonly Func<T> _read;

        internal ShellProperty(Func<T> read) => _read = read;

        public T Value => _read();
    }
}
