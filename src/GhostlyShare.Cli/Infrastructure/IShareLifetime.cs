/*
 * Contract whose returned task waits for the share to stop, taking a cancellation token.
 */
namespace GhostlyShare.Cli.Infrastructure;

public interface IShareLifetime
{
    Task WaitForStopAsync(CancellationToken cancellationToken);
}
