/*
 * Contract that takes the raw argument list and asynchronously yields an integer result.
 */
namespace GhostlyShare.Cli.Commands;

public interface ICliCommandDispatcher
{
    Task<int> RunAsync(
        IReadOnlyList<string> arguments,
        CancellationToken cancellationToken = default);
}
