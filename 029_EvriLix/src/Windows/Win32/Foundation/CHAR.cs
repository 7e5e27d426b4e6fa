/*
 * Wraps one signed byte as its own character type, so it cannot be mixed up with plain sbyte
 * values. Reading it as sbyte is implicit, building one from sbyte is explicit, and equality and
 * hashing use the raw value.
 */
namespace Windows.Win32.Foundation
{
    [global::System.Diagnostics.DebuggerDisplay("{Value}")]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public readonly struct CHAR
        : global::System.IEquatable<CHAR>
    {
        public readonly sbyte Value;

        public CHAR(sbyte value)
        {
            Value = value;
        }

        public static implicit operator sbyte(CHAR value) => value.Value;

        public static explicit operator CHAR(sbyte value) => new CHAR(value);

        public static bool operator ==(CHAR left, CHAR right) => left.Value == right.Value;

        public static bool operator !=(CHAR left, CHAR right) => !(left == right);

        public bool Equals(CHAR other) => Value == other.Value;

        public override bool Equals(object? obj) => obj is CHAR other && Equals(other);

        public override int GetHashCode() => Value.GetHashCode();

        /// <summary>
        /// Hex formatting of a negative sbyte prints its two's-complement byte, so a value of -1
        /// shows as 0xff.
        /// </summary>
        public override string ToString() => $"0x{Value:x}";
    }
}
