using GhostlyShare.Cli.Parsing;

namespace GhostlyShare.Cli.Commands;

public sealed class HelpCommand(IConsoleOutput output) : IHelpCommand
{
    public int Run(HelpInvocation invocation)
    {
        output.WriteOutLine("""
            Usage: ghs share <port|host:port|url> [options]   share a local app until Ctrl+C
                   ghs scan [--json] | doctor | version | help
                   ghs cloudflare [login|status|logout]       the token for --hostname
            Share options: --json | --url-only, --password | --password-env NAME,
              --password-attempts N (5), --password-session-minutes N (60),
              --expires 90s|30m|2h|1d, --hostname HOST (of your Cloudflare zone)
            """);
        return 0;
    }
}
