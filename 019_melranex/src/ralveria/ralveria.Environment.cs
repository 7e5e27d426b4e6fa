/*
 * Production is 0, so default(Environment) is Production; Staging is 1.
 */
namespace ralveria;

public enum Environment
{
    Production = 0,
    Staging = 1,
}
