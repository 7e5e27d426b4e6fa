/*
 * Maps a JSON object whose "count" property must be present onto Count.
 */
using System.Text.Json.Serialization;

namespace EvriLix.Shared;

internal class ContainersCountResponse
{
	[JsonPropertyName("count")]
	public required int Count { get; init; }
}
