/*
 * Prints the fixed usage text and always returns 0.
 */
using GhostlyShare.Cli.Parsing;

namespace GhostlyShare.Cli.Commands;

public sealed class HelpCommand(IConsoleOutput output) : IHelpCommand
{
    public int Run(HelpInvocation invocation)
    {
        // The closing quotes of the raw string set how much indentation is stripped. The defaults
        // in parentheses match the ShareInvocation defaults.
        output.WriteOutLine("""
            Usage: ghs share <port|host:port|url> [options]  (until Ctrl+C)
                   ghs scan [--json] | doctor | version | help
                   ghs cloudflare [login|status|logout]
            Share options: --json | --url-only, --password | --password-env NAME,
              --password-attempts N (5), --password-session-minutes N (60),
              --expires 90s|30m|2h|1d, --hostname HOST
            """);
        return 0;
    }
}
