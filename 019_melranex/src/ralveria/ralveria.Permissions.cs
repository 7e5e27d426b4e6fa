/*
 * Five permission levels numbered 0 to 4; the default is None.
 */
namespace ralveria;

public enum Permissions
{
    None = 0,
    Owner = 1,
    Editor = 2,
    Viewer = 3,
    Dropper = 4,
}
