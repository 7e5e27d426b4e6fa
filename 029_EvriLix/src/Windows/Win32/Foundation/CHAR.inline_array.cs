namespace Windows.Win32.Foundation
{
    /// <summary>
    /// Represents an inline array of 'CHAR' structs.
    /// </summary>
    /// <remarks>
    /// Each element can be referenced directly by name (e.g. <c>e._2</c>).
    /// Alternatively, <see cref="AsSpan()"/> may be used to treat the instance as a <c>Span</c>.
    /// </remarks>
    public struct __CHAR_129
    {
        /// <summary>
        /// The fixed element count. AsSpan and the ReadOnlySpan conversion both rely on the 129
        /// named fields being laid out contiguously from _0.
        /// </summary>
        private const int SpanLength = 129;

        /// <summary>
        /// The value of the instance.
        /// </summary>
        public CHAR _0;

        /// <inheritdoc cref="_0"/>
        public CHAR _1;

        /// <inheritdoc cref="_0"/>
        public CHAR _2;

        /// <inheritdoc cref="_0"/>
        public CHAR _3;

        /// <inheritdoc cref="_0"/>
        public CHAR _4;

        /// <inheritdoc cref="_0"/>
        public CHAR _5;

        /// <inheritdoc cref="_0"/>
        public CHAR _6;

        /// <inheritdoc cref="_0"/>
        public CHAR _7;

        /// <inheritdoc cref="_0"/>
        public CHAR _8;

        /// <inheritdoc cref="_0"/>
        public CHAR _9;

        /// <inheritdoc cref="_0"/>
        public CHAR _10;

        /// <inheritdoc cref="_0"/>
        public CHAR _11;

        /// <inheritdoc cref="_0"/>
        public CHAR _12;

        /// <inheritdoc cref="_0"/>
        public CHAR _13;

        /// <inheritdoc cref="_0"/>
        public CHAR _14;

        /// <inheritdoc cref="_0"/>
        public CHAR _15;

        /// <inheritdoc cref="_0"/>
        public CHAR _16;

        /// <inheritdoc cref="_0"/>
        public CHAR _17;

        /// <inheritdoc cref="_0"/>
        public CHAR _18;

        /// <inheritdoc cref="_0"/>
        public CHAR _19;

        /// <inheritdoc cref="_0"/>
        public CHAR _20;

        /// <inheritdoc cref="_0"/>
        public CHAR _21;

        /// <inheritdoc cref="_0"/>
        public CHAR _22;

        /// <inheritdoc cref="_0"/>
        public CHAR _23;

        /// <inheritdoc cref="_0"/>
        public CHAR _24;

        /// <inheritdoc cref="_0"/>
        public CHAR _25;

        /// <inheritdoc cref="_0"/>
        public CHAR _26;

        /// <inheritdoc cref="_0"/>
        public CHAR _27;

        /// <inheritdoc cref="_0"/>
        public CHAR _28;

        /// <inheritdoc cref="_0"/>
        public CHAR _29;

        /// <inheritdoc cref="_0"/>
        public CHAR _30;

        /// <inheritdoc cref="_0"/>
        public CHAR _31;

        /// <inheritdoc cref="_0"/>
        public CHAR _32;

        /// <inheritdoc cref="_0"/>
        public CHAR _33;

        /// <inheritdoc cref="_0"/>
        public CHAR _34;

        /// <inheritdoc cref="_0"/>
        public CHAR _35;

        /// <inheritdoc cref="_0"/>
        public CHAR _36;

        /// <inheritdoc cref="_0"/>
        public CHAR _37;

        /// <inheritdoc cref="_0"/>
        public CHAR _38;

        /// <inheritdoc cref="_0"/>
        public CHAR _39;

        /// <inheritdoc cref="_0"/>
        public CHAR _40;

        /// <inheritdoc cref="_0"/>
        public CHAR _41;

        /// <inheritdoc cref="_0"/>
        public CHAR _42;

        /// <inheritdoc cref="_0"/>
        public CHAR _43;

        /// <inheritdoc cref="_0"/>
        public CHAR _44;

        /// <inheritdoc cref="_0"/>
        public CHAR _45;

        /// <inheritdoc cref="_0"/>
        public CHAR _46;

        /// <inheritdoc cref="_0"/>
        public CHAR _47;

        /// <inheritdoc cref="_0"/>
        public CHAR _48;

        /// <inheritdoc cref="_0"/>
        public CHAR _49;

        /// <inheritdoc cref="_0"/>
        public CHAR _50;

        /// <inheritdoc cref="_0"/>
        public CHAR _51;

        /// <inheritdoc cref="_0"/>
        public CHAR _52;

        /// <inheritdoc cref="_0"/>
        public CHAR _53;

        /// <inheritdoc cref="_0"/>
        public CHAR _54;

        /// <inheritdoc cref="_0"/>
        public CHAR _55;

        /// <inheritdoc cref="_0"/>
        public CHAR _56;

        /// <inheritdoc cref="_0"/>
        public CHAR _57;

        /// <inheritdoc cref="_0"/>
        public CHAR _58;

        /// <inheritdoc cref="_0"/>
        public CHAR _59;

        /// <inheritdoc cref="_0"/>
        public CHAR _60;

        /// <inheritdoc cref="_0"/>
        public CHAR _61;

        /// <inheritdoc cref="_0"/>
        public CHAR _62;

        /// <inheritdoc cref="_0"/>
        public CHAR _63;

        /// <inheritdoc cref="_0"/>
        public CHAR _64;

        /// <inheritdoc cref="_0"/>
        public CHAR _65;

        /// <inheritdoc cref="_0"/>
        public CHAR _66;

        /// <inheritdoc cref="_0"/>
        public CHAR _67;

        /// <inheritdoc cref="_0"/>
        public CHAR _68;

        /// <inheritdoc cref="_0"/>
        public CHAR _69;

        /// <inheritdoc cref="_0"/>
        public CHAR _70;

        /// <inheritdoc cref="_0"/>
        public CHAR _71;

        /// <inheritdoc cref="_0"/>
        public CHAR _72;

        /// <inheritdoc cref="_0"/>
        public CHAR _73;

        /// <inheritdoc cref="_0"/>
        public CHAR _74;

        /// <inheritdoc cref="_0"/>
        public CHAR _75;

        /// <inheritdoc cref="_0"/>
        public CHAR _76;

        /// <inheritdoc cref="_0"/>
        public CHAR _77;

        /// <inheritdoc cref="_0"/>
        public CHAR _78;

        /// <inheritdoc cref="_0"/>
        public CHAR _79;

        /// <inheritdoc cref="_0"/>
        public CHAR _80;

        /// <inheritdoc cref="_0"/>
        public CHAR _81;

        /// <inheritdoc cref="_0"/>
        public CHAR _82;

        /// <inheritdoc cref="_0"/>
        public CHAR _83;

        /// <inheritdoc cref="_0"/>
        public CHAR _84;

        /// <inheritdoc cref="_0"/>
        public CHAR _85;

        /// <inheritdoc cref="_0"/>
        public CHAR _86;

        /// <inheritdoc cref="_0"/>
        public CHAR _87;

        /// <inheritdoc cref="_0"/>
        public CHAR _88;

        /// <inheritdoc cref="_0"/>
        public CHAR _89;

        /// <inheritdoc cref="_0"/>
        public CHAR _90;

        /// <inheritdoc cref="_0"/>
        public CHAR _91;

        /// <inheritdoc cref="_0"/>
        public CHAR _92;

        /// <inheritdoc cref="_0"/>
        public CHAR _93;

        /// <inheritdoc cref="_0"/>
        public CHAR _94;

        /// <inheritdoc cref="_0"/>
        public CHAR _95;

        /// <inheritdoc cref="_0"/>
        public CHAR _96;

        /// <inheritdoc cref="_0"/>
        public CHAR _97;

        /// <inheritdoc cref="_0"/>
        public CHAR _98;

        /// <inheritdoc cref="_0"/>
        public CHAR _99;

        /// <inheritdoc cref="_0"/>
        public CHAR _100;

        /// <inheritdoc cref="_0"/>
        public CHAR _101;

        /// <inheritdoc cref="_0"/>
        public CHAR _102;

        /// <inheritdoc cref="_0"/>
        public CHAR _103;

        /// <inheritdoc cref="_0"/>
        public CHAR _104;

        /// <inheritdoc cref="_0"/>
        public CHAR _105;

        /// <inheritdoc cref="_0"/>
        public CHAR _106;

        /// <inheritdoc cref="_0"/>
        public CHAR _107;

        /// <inheritdoc cref="_0"/>
        public CHAR _108;

        /// <inheritdoc cref="_0"/>
        public CHAR _109;

        /// <inheritdoc cref="_0"/>
        public CHAR _110;

        /// <inheritdoc cref="_0"/>
        public CHAR _111;

        /// <inheritdoc cref="_0"/>
        public CHAR _112;

        /// <inheritdoc cref="_0"/>
        public CHAR _113;

        /// <inheritdoc cref="_0"/>
        public CHAR _114;

        /// <inheritdoc cref="_0"/>
        public CHAR _115;

        /// <inheritdoc cref="_0"/>
        public CHAR _116;

        /// <inheritdoc cref="_0"/>
        public CHAR _117;

        /// <inheritdoc cref="_0"/>
        public CHAR _118;

        /// <inheritdoc cref="_0"/>
        public CHAR _119;

        /// <inheritdoc cref="_0"/>
        public CHAR _120;

        /// <inheritdoc cref="_0"/>
        public CHAR _121;

        /// <inheritdoc cref="_0"/>
        public CHAR _122;

        /// <inheritdoc cref="_0"/>
        public CHAR _123;

        /// <inheritdoc cref="_0"/>
        public CHAR _124;

        /// <inheritdoc cref="_0"/>
        public CHAR _125;

        /// <inheritdoc cref="_0"/>
        public CHAR _126;

        /// <inheritdoc cref="_0"/>
        public CHAR _127;

        /// <inheritdoc cref="_0"/>
        public CHAR _128;

        /// <summary>
        /// The length of the inline array.
        /// </summary>
        public readonly int Length => SpanLength;

        /// <summary>
        /// Gets a <see cref="global::System.Span{T}"/> view over this instance.
        /// </summary>
        /// <returns>A span covering all elements of <see langword="this"/> array.</returns>
        [global::System.Diagnostics.CodeAnalysis.UnscopedRef]
        public global::System.Span<CHAR> AsSpan() => global::System.Runtime.InteropServices.MemoryMarshal.CreateSpan(ref _0, SpanLength);

        /// <summary>Gets a read-only <see cref="global::System.ReadOnlySpan{T}"/> view over this instance.</summary>
        [global::System.Diagnostics.CodeAnalysis.UnscopedRef]
        public readonly global::System.ReadOnlySpan<CHAR> AsReadOnlySpan() => global::System.Runtime.InteropServices.MemoryMarshal.CreateReadOnlySpan(in global::System.Runtime.CompilerServices.Unsafe.AsRef(in _0), SpanLength);

        /// <summary>Implicit cast operator from <see cref="global::System.ReadOnlySpan{T}"/>.</summary>
        /// <remarks>Copies the span into a new instance and clears the remaining elements.</remarks>
        /// <param name="value">The elements to copy.</param>
        public static implicit operator __CHAR_129(global::System.ReadOnlySpan<CHAR> value)
        {
            // Starts from a zeroed array, so positions past the input end up zero.
            var defaultInlineArray = default(__CHAR_129);
            // Throws ArgumentException when the input holds more than 129 elements, since the
            // destination span is only 129 long.
            value.CopyTo(defaultInlineArray.AsSpan());
            var tempLength = value.Length;

            var tempSpan = defaultInlineArray.AsSpan();
            // Clears from the input length through 129. An empty input leaves all 129 elements
            // zero, and a full 129-element input clears an empty range.
            tempSpan[tempLength..SpanLength].Clear();
            return defaultInlineArray;
        }
    }
}
