/*
 * Declares a reader that returns a requested number of recent lines from a named file as one
 * string.
 */
namespace EvriLix.Logging
{
    internal interface ILogReader
    {
        string ReadRecentLines(string fileName, int linesToReadCount);
    }
}
