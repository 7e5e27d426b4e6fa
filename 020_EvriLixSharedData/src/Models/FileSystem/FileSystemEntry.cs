using EvriLix.Shared.Data.Enums.FileSystem;

namespace EvriLix.Shared.Data.Models.FileSystem;

/// <summary>
/// Being a readonly record struct, two entries compare equal when every field matches, including
/// FileId and ReparsePointTag.
/// </summary>
public readonly record struct FileSystemEntry
{
	public required string Name { get; init; }

	// This cannot be nullable because otherwise we couldn't get
	// reliable information from enumerating files in a directory.
	public required FileAttributesEx Attributes { get; init; }

	// This cannot be nullable because otherwise we couldn't get
	// reliable information from enumerating files in a directory.
	public required long Length { get; init; }

	public required FileId FileId { get; init; }

	// This cannot be nullable because otherwise we couldn't get
	// reliable information from enumerating files in a directory.
	/// WARNING:
	///   If you want to get information about the *real* reparse point tag,
	///   you need to check the directory where the file is located for its parent.
	///   This is because this structure holds information about the *entry* in the
	///   file system, not about the file itself.
	public required uint ReparsePointTag { get; init; }

	/// <summary>
	/// Hex is padded to eight digits, so tag 0x1A becomes 0x0000001A.
	/// </summary>
	public override string ToString() =>
		$"`{Name}`: Attributes: {Attributes}, Length: {Length}, Reparse Point Tag: 0x{ReparsePointTag:X8}, FileId: {FileId}";
}
