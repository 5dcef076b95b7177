/*
 * Synchronous contract that runs a parsed HelpInvocation and returns an integer result.
 */
using GhostlyShare.Cli.Parsing;

namespace GhostlyShare.Cli.Commands;

public interface IHelpCommand
{
    int Run(HelpInvocation invocation);
}
