/*
 * Stores exactly three ulong values inline and exposes them as spans; converting from a span of up
 * to three items copies them and zero-fills the rest.
 */
using System;

namespace Windows.Win32;

public unsafe struct __ulong_3
{
	private const int SpanLength = 3;

	public fixed ulong Value[3];

	public readonly int Length => 3;

	[global::System.Diagnostics.CodeAnalysis.UnscopedRef]
	public global::System.Span<ulong> AsSpan() => global::System.Runtime.InteropServices.MemoryMarshal.CreateSpan(ref Value[0], 3);

	/// <summary>
	/// The read-only view points at the stored values themselves, so later writes through AsSpan
	/// show through it.
	/// </summary>
	[global::System.Diagnostics.CodeAnalysis.UnscopedRef]
	public readonly global::System.ReadOnlySpan<ulong> AsReadOnlySpan() => global::System.Runtime.InteropServices.MemoryMarshal.CreateReadOnlySpan(in global::System.Runtime.CompilerServices.Unsafe.AsRef(in Value[0]), 3);

	public readonly bool Equals(global::System.ReadOnlySpan<ulong> value) => AsReadOnlySpan().SequenceEqual(value);

	/// <summary>
	/// Example: converting {7} stores 7 in slot 0 and clears slots 1–2; converting four items makes
	/// CopyTo throw.
	/// </summary>
	public static implicit operator __ulong_3(global::System.ReadOnlySpan<ulong> value)
	{
		__ulong_3 result = default;
		value.CopyTo(result.AsSpan());
		result.AsSpan().Slice(value.Length, 3 - value.Length).Clear();
		return result;
	}
}
