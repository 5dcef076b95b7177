/*
 * Contract for running a parsed ShareInvocation asynchronously, yielding an integer result.
 */
using GhostlyShare.Cli.Parsing;

namespace GhostlyShare.Cli.Commands;

public interface IShareCommand
{
    Task<int> RunAsync(
        ShareInvocation invocation,
        CancellationToken cancellationToken = default);
}
