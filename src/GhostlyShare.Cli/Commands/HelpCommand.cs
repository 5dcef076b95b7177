using GhostlyShare.Cli.Infrastructure;
using GhostlyShare.Cli.Parsing;

namespace GhostlyShare.Cli.Commands;

public sealed class HelpCommand(IConsoleOutput output) : IHelpCommand
{
    public int Run(HelpInvocation invocation)
    {
        output.WriteOutLine("""
            Ghostly Share CLI: share a local web app through a public link.

            Usage:
              ghs share <port|host:port|url> [options]  share until Ctrl+C
              ghs scan [--json]                         list the local web apps
              ghs doctor                                check cloudflared and the Cloudflare token
              ghs cloudflare [login|status|logout]      manage the Cloudflare token for --hostname
              ghs version | help

            Share options:
              --json | --url-only             JSON lines, or only the public URL
              --password                      ask for a password that guards the link
              --password-env NAME             take that password from variable NAME
              --password-attempts N           wrong passwords before lock-out (5)
              --password-session-minutes N    how long a right password lasts (60)
              --expires 90s|30m|2h|1d         stop sharing after that time
              --hostname HOST                 publish on HOST of your Cloudflare zone
            """);
        return 0;
    }
}
