using System;
using EvriLix.Data.Defaults;
using EvriLix.Data.Enums;

namespace EvriLix.Application
{
    /// <summary>
    /// What a launch asks of the app, read from its command line: a sign-in link
    /// ("evrilix://login..."), the link that ends a second-factor check ("evrilix://mfa_finished..."),
    /// or a plain start, with "--source &lt;LockerSource&gt;" naming where it came from. An argument
    /// that none of these takes makes the launch invalid.
    /// </summary>
    public class LaunchArguments
    {
        private const string DeepLinkPrefix = "evrilix://";

        public LaunchCommand Command { get; private set; } = LaunchCommand.Start;

        public LockerSource Source { get; private set; } = LockerSource.Undefined;

        public bool IsValid { get; private set; } = true;

        public static LaunchArguments Process(string[] args)
        {
            var launchArguments = new LaunchArguments();
            if (args == null || args.Length == 0)
            {
                return launchArguments;
            }

            if (args[0].StartsWith(DeepLinkPrefix, StringComparison.OrdinalIgnoreCase))
            {
                launchArguments.Command = args[0].StartsWith(Constants.CalvoTraMfaRedirectUriPrefix, StringComparison.OrdinalIgnoreCase)
                    ? LaunchCommand.MfaDeepLink
                    : LaunchCommand.DeepLink;
                return launchArguments;
            }

            for (int i = 0; i < args.Length; i++)
            {
                var argument = args[i];
                if (argument.Equals(Constants.LOCKER_SOURCE_ARGUMENT, StringComparison.OrdinalIgnoreCase)
                    && i + 1 < args.Length
                    && Enum.TryParse(args[i + 1], true, out LockerSource source))
                {
                    launchArguments.Source = source;
                    i++;
                }
                else if (!argument.Equals(Constants.SYSTRAY_STARTUP_ARGUMENT, StringComparison.OrdinalIgnoreCase)
                    && !argument.Equals(Constants.RESET_MP_ARGUMENT, StringComparison.OrdinalIgnoreCase))
                {
                    launchArguments.IsValid = false;
                }
            }

            return launchArguments;
        }
    }
}
