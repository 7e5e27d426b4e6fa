/*
 * Exception that carries a LaunchCommand, with a message that is either given or built from a
 * localized template.
 */
using System;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;

namespace EvriLix.Data.Exceptions
{
    public class InvalidLaunchCommandException : Exception
    {
        public LaunchCommand Command { get; }

        /// <summary>
        /// string.Format puts the command's ToString text at the template's {0}; a template without
        /// {0} simply leaves the command out.
        /// </summary>
        public InvalidLaunchCommandException(LaunchCommand command) : this(command, string.Format(Strings.InvalidLaunchCommandExceptionMessage, command))
        {
        }

        public InvalidLaunchCommandException(LaunchCommand command, string message) : base(message)
        {
            Command = command;
        }
    }
}
