/*
 * Builds one command-line string from an argument array: each argument that holds a space is
 * wrapped in quotes by EscapeArguments, and the results are joined with a space.
 */
using EvriLix.Core.Extensions;
using System.Linq;

namespace EvriLix.Core.Helpers
{
    public static class ArgumentHelper
    {
        public static string GetConcatenatedEscapedArguments(string[] arguments)
        {
            return EscapeArguments(arguments).Join(" ");
        }

        private static string[] EscapeArguments(string[] arguments)
        {
            var copy = arguments.Copy();
            //escaping quotes if necessary https://docs.microsoft.com/en-us/cpp/c-language/parsing-c-command-line-arguments
            for (var i = 0; i < copy.Length; i++)
            {
                if (copy[i].Contains(' '))
                {
                    if (!copy[i].StartsWith("\"") || !copy[i].EndsWith("\""))
                    {
                        // Inner quotes are doubled before wrapping, so say "hi" now becomes "say
                        // ""hi"" now"; arguments without spaces, or already quoted at both ends,
                        // stay as they are.
                        copy[i] = $"\"{copy[i].Replace("\"", "\"\"")}\"";
                    }
                }
            }

            return copy;
        }
    }
}
