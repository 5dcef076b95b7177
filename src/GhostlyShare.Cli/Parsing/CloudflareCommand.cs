/*
 * Lists the four Cloudflare subcommands the parser can select: Help, Login, Status and Logout.
 */
namespace GhostlyShare.Cli.Parsing;

public enum CloudflareCommand
{
    Help,
    Login,
    Status,
    Logout
}
