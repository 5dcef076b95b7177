/*
 * Contract for running a parsed CloudflareInvocation asynchronously, yielding an integer result.
 */
using GhostlyShare.Cli.Parsing;

namespace GhostlyShare.Cli.Commands;

public interface ICloudflareCommand
{
    Task<int> RunAsync(CloudflareInvocation invocation, CancellationToken cancellationToken = default);
}
