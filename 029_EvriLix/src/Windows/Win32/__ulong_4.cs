/*
 * Stores exactly four ulong values inline and exposes them as spans; converting from a span of up
 * to four items copies them and zero-fills the tail.
 */
using System;

namespace Windows.Win32;

public unsafe struct __ulong_4
{
	private const int SpanLength = 4;

	public fixed ulong Value[4];

	public readonly int Length => 4;

	[global::System.Diagnostics.CodeAnalysis.UnscopedRef]
	public global::System.Span<ulong> AsSpan() => global::System.Runtime.InteropServices.MemoryMarshal.CreateSpan(ref Value[0], 4);

	[global::System.Diagnostics.CodeAnalysis.UnscopedRef]
	public readonly global::System.ReadOnlySpan<ulong> AsReadOnlySpan() => global::System.Runtime.InteropServices.MemoryMarshal.CreateReadOnlySpan(in global::System.Runtime.CompilerServices.Unsafe.AsRef(in Value[0]), 4);

	/// <summary>
	/// The comparison is element by element over all four slots, and a span of any other length
	/// compares unequal.
	/// </summary>
	public readonly bool Equals(global::System.ReadOnlySpan<ulong> value) => AsReadOnlySpan().SequenceEqual(value);

	public static implicit operator __ulong_4(global::System.ReadOnlySpan<ulong> value)
	{
		__ulong_4 result = default;
		value.CopyTo(result.AsSpan());
		// After copying two items, this clears slots 2–3; for a full four-item span the slice is
		// empty and nothing is cleared.
		result.AsSpan().Slice(value.Length, 4 - value.Length).Clear();
		return result;
	}
}
