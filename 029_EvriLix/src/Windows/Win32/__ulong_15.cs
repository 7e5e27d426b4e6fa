/*
 * Stores exactly 15 ulong values inline and exposes them as spans; converting from a span copies
 * its items and zero-fills the remaining slots.
 */
using System;

namespace Windows.Win32;

public unsafe struct __ulong_15
{
	private const int SpanLength = 15;

	public fixed ulong Value[15];

	public readonly int Length => SpanLength;

	public ulong this[int index] => Value[index];

	/// <summary>
	/// The span points into this struct's own storage, so writing through it changes the struct,
	/// and the span must not outlive the struct.
	/// </summary>
	[global::System.Diagnostics.CodeAnalysis.UnscopedRef]
	public global::System.Span<ulong> AsSpan() => global::System.Runtime.InteropServices.MemoryMarshal.CreateSpan(ref Value[0], SpanLength);

	[global::System.Diagnostics.CodeAnalysis.UnscopedRef]
	public readonly global::System.ReadOnlySpan<ulong> AsReadOnlySpan() => global::System.Runtime.InteropServices.MemoryMarshal.CreateReadOnlySpan(in global::System.Runtime.CompilerServices.Unsafe.AsRef(in Value[0]), SpanLength);

	/// <summary>
	/// SequenceEqual also compares lengths, so a span shorter than 15 is unequal even if the
	/// remaining stored values are zero.
	/// </summary>
	public readonly bool Equals(global::System.ReadOnlySpan<ulong> value) => AsReadOnlySpan().SequenceEqual(value);

	public static implicit operator __ulong_15(global::System.ReadOnlySpan<ulong> value)
	{
		__ulong_15 result = default;
		// CopyTo throws if value has more than 15 items; a 4-item span fills slots 0–3, and the
		// next line clears slots 4–14.
		value.CopyTo(result.AsSpan());
		result.AsSpan().Slice(value.Length, SpanLength - value.Length).Clear();
		return result;
	}
}
