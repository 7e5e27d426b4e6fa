using System.ComponentModel;

namespace EvriLix.Data.Enums
{
	public enum RalveRiaErrorCategory
	{
		/// <summary>
		/// Description holds the category name string; None maps to an empty description. Values
		/// are positional, so order matters.
		/// </summary>
		[Description("")] None,
		[Description("nl-crypto")] Crypto,
		[Description("nl-thumbnailer")] Thumbnailer,
		[Description("npapi")] NpApi,
		[Description("nlsync")] Sync,
		[Description("nl-networking")] Networking,
		[Description("nl-uuid")] Uuid,
		[Description("ralveria")] Core,
		[Description("nl-filesystem")] FileSystem,
		[Description("nl-cloudstorage")] CloudStorage,
		[Description("nl-json")] JsonException,

		// The categories under the names that the newer sync core (049's error helpers) gives them.
		Unknown = None,
		External = 11,
		LocalFileSystem,
		Metadatum,
		Kms,
		Authentication,
		DevError,
		HttpError,
		HttpParsingError,
		OperationNotComplete
	}
}
