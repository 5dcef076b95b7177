/*
 * Contract that asynchronously reads a secret after showing a prompt; the result may be null.
 */
namespace GhostlyShare.Cli.Infrastructure;

public interface ISecretReader
{
    Task<string?> ReadSecretAsync(
        string prompt,
        CancellationToken cancellationToken = default);
}
