/*
 * Holds a raw bitmap handle pointer and takes no ownership of it, since nothing here frees it.
 * Reading it as void*, IntPtr or HGDIOBJ is implicit, while building one from a pointer or number
 * is explicit. Equality compares addresses only.
 */
namespace Windows.Win32.Graphics.Gdi
{
    [global::System.Diagnostics.DebuggerDisplay("{Value}")]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public readonly struct HBITMAP
        : global::System.IEquatable<HBITMAP>
    {
        public readonly unsafe void* Value;

        public unsafe HBITMAP(void* value)
        {
            Value = value;
        }

        /// <summary>
        /// Reinterprets the integer as an address, so new HBITMAP(0) equals Null.
        /// </summary>
        public unsafe HBITMAP(nint value)
            : this((void*)value)
        {
        }

        /// <summary>
        /// Null is default(HBITMAP), a zero pointer, which is exactly what IsNull checks for.
        /// </summary>
        public static HBITMAP Null => default;

        public unsafe bool IsNull => Value == default;

        public static unsafe implicit operator void*(HBITMAP value) => value.Value;

        public static unsafe explicit operator HBITMAP(void* value) => new HBITMAP(value);

        public static unsafe bool operator ==(HBITMAP left, HBITMAP right) => left.Value == right.Value;

        public static bool operator !=(HBITMAP left, HBITMAP right) => !(left == right);

        public unsafe bool Equals(HBITMAP other) => Value == other.Value;

        public override bool Equals(object? obj) => obj is HBITMAP other && Equals(other);

        /// <summary>
        /// Casting the pointer to int keeps only its low 32 bits in a 64-bit process, so distinct
        /// handles can share a hash; Equals still compares the full pointer.
        /// </summary>
        public override unsafe int GetHashCode() => unchecked((int)Value);

        public override unsafe string ToString() => $"0x{((nuint)Value):x}";
        
        public static unsafe implicit operator global::System.IntPtr(HBITMAP value) => (global::System.IntPtr)value.Value;
        
        public static unsafe explicit operator HBITMAP(global::System.IntPtr value) => new HBITMAP((void*)value);
        
        public static unsafe explicit operator HBITMAP(nuint value) => new HBITMAP((void*)value);                    
        
        
        /// <summary>
        /// Widens by copying the same pointer into an HGDIOBJ, so a bitmap handle can be passed
        /// wherever a general GDI object handle is taken.
        /// </summary>
        public static unsafe implicit operator Windows.Win32.Graphics.Gdi.HGDIOBJ(HBITMAP value) => new Windows.Win32.Graphics.Gdi.HGDIOBJ(value.Value);
    }
}
