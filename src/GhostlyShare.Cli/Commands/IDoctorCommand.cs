/*
 * Contract for running a parsed DoctorInvocation asynchronously, yielding an integer result.
 */
using GhostlyShare.Cli.Parsing;

namespace GhostlyShare.Cli.Commands;

public interface IDoctorCommand
{
    Task<int> RunAsync(
        DoctorInvocation invocation,
        CancellationToken cancellationToken = default);
}
