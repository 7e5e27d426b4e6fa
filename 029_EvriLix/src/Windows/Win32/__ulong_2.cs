/*
 * Stores exactly two ulong values inline and exposes them as spans; converting from a span of at
 * most two items copies them and zeroes any unused slot.
 */
using System;

namespace Windows.Win32;

public unsafe struct __ulong_2
{
	private const int SpanLength = 2;

	public fixed ulong Value[2];

	public readonly int Length => 2;

	/// <summary>
	/// Writing through the returned span changes this struct, and the span must not outlive it.
	/// </summary>
	[global::System.Diagnostics.CodeAnalysis.UnscopedRef]
	public global::System.Span<ulong> AsSpan() => global::System.Runtime.InteropServices.MemoryMarshal.CreateSpan(ref Value[0], 2);

	[global::System.Diagnostics.CodeAnalysis.UnscopedRef]
	public readonly global::System.ReadOnlySpan<ulong> AsReadOnlySpan() => global::System.Runtime.InteropServices.MemoryMarshal.CreateReadOnlySpan(in global::System.Runtime.CompilerServices.Unsafe.AsRef(in Value[0]), 2);

	/// <summary>
	/// Lengths must match too, so a one-item span never equals this two-item buffer.
	/// </summary>
	public readonly bool Equals(global::System.ReadOnlySpan<ulong> value) => AsReadOnlySpan().SequenceEqual(value);

	public static implicit operator __ulong_2(global::System.ReadOnlySpan<ulong> value)
	{
		__ulong_2 result = default;
		// A longer span throws here; a one-item span fills slot 0 and the next line clears slot 1.
		value.CopyTo(result.AsSpan());
		result.AsSpan().Slice(value.Length, 2 - value.Length).Clear();
		return result;
	}
}
