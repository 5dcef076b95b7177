/*
 * Synchronous contract that runs a parsed VersionInvocation and returns an integer result.
 */
using GhostlyShare.Cli.Parsing;

namespace GhostlyShare.Cli.Commands;

public interface IVersionCommand
{
    int Run(VersionInvocation invocation);
}
