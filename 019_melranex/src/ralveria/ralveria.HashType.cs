/*
 * Two hash kinds: Sha1 is 0 and the default; Blake2b256 is 1.
 */
namespace ralveria;

public enum HashType
{
    Sha1 = 0,
    Blake2b256 = 1,
}
