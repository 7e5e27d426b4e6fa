/*
 * Wraps a one-byte Win32 truth value so it keeps its one-byte size inside interop structs while
 * still converting to and from C# bool. Any nonzero byte reads as true, but equality compares the
 * raw bytes.
 */
namespace Windows.Win32.Foundation
{
    [global::System.Diagnostics.DebuggerDisplay("{Value}")]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public readonly struct BOOLEAN
        : global::System.IEquatable<BOOLEAN>
    {
        public readonly byte Value;

        public BOOLEAN(byte value)
        {
            Value = value;
        }
        
        public BOOLEAN(bool value)
        {
            // true is always stored as 1, so a BOOLEAN built from true equals one built from byte
            // 1 but not one built from byte 2, even though both convert to true.
            Value = value ? (byte)1 : (byte)0;
        }

        public static implicit operator byte(BOOLEAN value) => value.Value;

        public static implicit operator bool(BOOLEAN value) => value.Value != 0;

        public static implicit operator BOOLEAN(bool value) => new BOOLEAN(value);

        /// <summary>
        /// Explicit because any byte is kept unchanged, including values other than 0 and 1.
        /// </summary>
        public static explicit operator BOOLEAN(byte value) => new BOOLEAN(value);

        public static bool operator ==(BOOLEAN left, BOOLEAN right) => left.Value == right.Value;

        public static bool operator !=(BOOLEAN left, BOOLEAN right) => !(left == right);

        public bool Equals(BOOLEAN other) => Value == other.Value;

        public override bool Equals(object? obj) => obj is BOOLEAN other && Equals(other);

        public override int GetHashCode() => Value.GetHashCode();

        public override string ToString() => $"0x{Value:x}";
    }
}
