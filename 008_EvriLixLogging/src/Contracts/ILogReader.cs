/*
 * Contract for returning a given number of lines from a named file.
 */
namespace EvriLix.Logging.Contracts;

internal interface ILogReader
{
    string ReadRecentLines(string fileName, int linesToReadCount);
}
