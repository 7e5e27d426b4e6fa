using System.Diagnostics.CodeAnalysis;

#pragma warning disable CC0021

namespace ralveria
{
	/// <summary>
	/// NodeReference.hpp — CppProxy
	/// Cross-platform reference resolution without OS-level framework dependencies.
	/// C++ owns all logic; platform wrappers are Djinni bridges.
	/// </summary>
	public sealed class NodeReference
	{
	}
}
