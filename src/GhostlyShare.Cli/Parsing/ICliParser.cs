/*
 * Contract that turns the raw argument list into a single CliInvocation.
 */
namespace GhostlyShare.Cli.Parsing;

public interface ICliParser
{
    CliInvocation Parse(IReadOnlyList<string> arguments);
}
