/*
 * Soft is 0 and the default value; Hard is 1.
 */
namespace ralveria;

public enum DeletionType
{
    Soft = 0,
    Hard = 1,
}
