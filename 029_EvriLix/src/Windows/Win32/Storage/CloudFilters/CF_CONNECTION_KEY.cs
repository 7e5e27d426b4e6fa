/*
 * Wraps a 64-bit connection key as its own type, so it cannot be mixed up with other long values
 * by accident. Reading it as long is implicit, building one from a long is explicit, and equality
 * and hashing use the raw value.
 */
namespace Windows.Win32.Storage.CloudFilters
{
    [global::System.Diagnostics.DebuggerDisplay("{Value}")]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public readonly struct CF_CONNECTION_KEY
        : global::System.IEquatable<CF_CONNECTION_KEY>
    {
        public readonly long Value;

        public CF_CONNECTION_KEY(long value)
        {
            Value = value;
        }

        public static implicit operator long(CF_CONNECTION_KEY value) => value.Value;

        public static explicit operator CF_CONNECTION_KEY(long value) => new CF_CONNECTION_KEY(value);

        public static bool operator ==(CF_CONNECTION_KEY left, CF_CONNECTION_KEY right) => left.Value == right.Value;

        public static bool operator !=(CF_CONNECTION_KEY left, CF_CONNECTION_KEY right) => !(left == right);

        public bool Equals(CF_CONNECTION_KEY other) => Value == other.Value;

        public override bool Equals(object? obj) => obj is CF_CONNECTION_KEY other && Equals(other);

        public override int GetHashCode() => Value.GetHashCode();

        /// <summary>
        /// Hex formatting of a negative key prints its two's-complement form, so -1 shows as
        /// 0xffffffffffffffff.
        /// </summary>
        public override string ToString() => $"0x{Value:x}";
    }
}
