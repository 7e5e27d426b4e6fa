/*
 * Holds a raw, untyped GDI object handle pointer and takes no ownership of it, since nothing here
 * frees it. It serves as the shared handle type that bitmap handles widen into. Equality, hashing
 * and text all work on the pointer value alone.
 */
namespace Windows.Win32.Graphics.Gdi
{
    [global::System.Diagnostics.DebuggerDisplay("{Value}")]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public readonly struct HGDIOBJ
        : global::System.IEquatable<HGDIOBJ>
    {
        public readonly unsafe void* Value;

        public unsafe HGDIOBJ(void* value)
        {
            Value = value;
        }

        /// <summary>
        /// Reinterprets the integer as an address, so new HGDIOBJ(0) equals Null and IsNull returns
        /// true.
        /// </summary>
        public unsafe HGDIOBJ(nint value)
            : this((void*)value)
        {
        }

        public static HGDIOBJ Null => default;

        public unsafe bool IsNull => Value == default;

        public static unsafe implicit operator void*(HGDIOBJ value) => value.Value;

        public static unsafe explicit operator HGDIOBJ(void* value) => new HGDIOBJ(value);

        public static unsafe bool operator ==(HGDIOBJ left, HGDIOBJ right) => left.Value == right.Value;

        public static bool operator !=(HGDIOBJ left, HGDIOBJ right) => !(left == right);

        public unsafe bool Equals(HGDIOBJ other) => Value == other.Value;

        public override bool Equals(object? obj) => obj is HGDIOBJ other && Equals(other);

        /// <summary>
        /// Only the low 32 bits of the address feed the hash in a 64-bit process, so collisions are
        /// possible; Equals still compares the whole pointer.
        /// </summary>
        public override unsafe int GetHashCode() => unchecked((int)Value);

        /// <summary>
        /// Prints the address as unsigned hex, for example 0x1a2b, so it never shows a minus sign.
        /// </summary>
        public override unsafe string ToString() => $"0x{((nuint)Value):x}";
        
        public static unsafe implicit operator global::System.IntPtr(HGDIOBJ value) => (global::System.IntPtr)value.Value;
        
        public static unsafe explicit operator HGDIOBJ(global::System.IntPtr value) => new HGDIOBJ((void*)value);
        
        public static unsafe explicit operator HGDIOBJ(nuint value) => new HGDIOBJ((void*)value);                    
    }
}
