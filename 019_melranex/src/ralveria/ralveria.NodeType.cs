/*
 * File is 0; Folder aliases Dir, so both names equal 1.
 */
namespace ralveria;

public enum NodeType
{
    File = 0,
    Dir = 1,
    Folder = Dir,
}
