/*
 * Contract for running a parsed ScanInvocation asynchronously, yielding an integer result.
 */
using GhostlyShare.Cli.Parsing;

namespace GhostlyShare.Cli.Commands;

public interface IScanCommand
{
    Task<int> RunAsync(ScanInvocation invocation, CancellationToken cancellationToken = default);
}
