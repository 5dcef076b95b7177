/*
 * Contract that asynchronously resolves a target string into a LocalShareTarget.
 */
namespace GhostlyShare.Cli.Services;

public interface ILocalShareTargetResolver
{
    Task<LocalShareTarget> ResolveAsync(
        string target,
        CancellationToken cancellationToken = default);
}
