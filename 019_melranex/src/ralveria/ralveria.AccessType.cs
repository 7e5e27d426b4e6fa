/*
 * Four access kinds numbered 0 to 3; default(AccessType) is User.
 */
namespace ralveria;

public enum AccessType
{
    User = 0,
    RootShareLink = 1,
    ShareLink = 2,
    DropLink = 3,
}
