/*
 * Holds required IV, Key and Tag byte arrays and a Guid named Url, assignable only at
 * initialization.
 */
namespace EvriLix.Shared.Data;

public class ThumbnailMetadata {
    public required byte[] IV {
        get; init;
    }

    public required byte[] Key {
        get; init;
    }

    public required byte[] Tag {
        get; init;
    }

    public required Guid Url {
        get; init;
    }
}
