namespace Windows.Win32.Foundation
{
    /// <summary>
    /// Wraps a BSTR pointer without owning it; nothing here frees the string.
    /// </summary>
    [global::System.Diagnostics.DebuggerDisplay("{Value}")]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public readonly unsafe struct BSTR
        : global::System.IEquatable<BSTR>
    {
        public readonly unsafe char* Value;

        public unsafe BSTR(char* value)
        {
            Value = value;
        }

        public unsafe BSTR(nint value)
            : this((char*)value)
        {
        }

        public static unsafe implicit operator char*(BSTR value) => value.Value;

        public static unsafe explicit operator BSTR(char* value) => new BSTR(value);

        public static unsafe bool operator ==(BSTR left, BSTR right) => left.Value == right.Value;

        public static bool operator !=(BSTR left, BSTR right) => !(left == right);

        public unsafe bool Equals(BSTR other) => Value == other.Value;

        public override bool Equals(object? obj) => obj is BSTR other && Equals(other);

        public override unsafe int GetHashCode() => unchecked((int)Value);

        /// <summary>
        /// A null pointer yields a null string rather than an empty one.
        /// </summary>
        public override unsafe string? ToString() => (nuint)Value != 0 ? global::System.Runtime.InteropServices.Marshal.PtrToStringBSTR((nint)Value) : null;

        public static unsafe implicit operator global::System.IntPtr(BSTR value) => (nint)value.Value;

        public static unsafe explicit operator BSTR(global::System.IntPtr value) => new BSTR((char*)value);

        /// <summary>
        /// The length is read from the 4-byte prefix stored just before the characters. It holds a
        /// byte count, so 10 bytes gives 5 characters, and a null pointer gives 0.
        /// </summary>
        public static unsafe explicit operator BSTR(nuint value) => new BSTR((char*)value);

        /// <summary>Gets the length in characters of a <see cref="BSTR" />.</summary>
        public unsafe int Length => (nuint)Value != 0 ? *((int*)this.Value - 1) / sizeof(char) : 0;

        /// <summary>Returns a read-only span for the specified <see cref="BSTR" />.</summary>
        /// <param name="bstr">The <see cref="BSTR" /> value for which a read-only span is returned.</param>
        /// <returns>A read-only span for the specified <see cref="BSTR" />.</returns>
        public static unsafe implicit operator global::System.ReadOnlySpan<char>(BSTR bstr) => (nuint)bstr.Value != 0? new global::System.ReadOnlySpan<char>(bstr.Value, *((int*)bstr.Value - 1) / sizeof(char)): default;

        /// <summary>Returns a read-only span for the specified <see cref="BSTR" />.</summary>
        /// <returns>A read-only span for the specified <see cref="BSTR" />.</returns>
        public global::System.ReadOnlySpan<char> AsSpan() => (global::System.ReadOnlySpan<char>)this;
    }
}
