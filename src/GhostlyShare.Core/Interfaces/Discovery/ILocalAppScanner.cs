/*
 * Probes one URL for an HTTP app, or scans every local listening port.
 */
namespace GhostlyShare.Core.Interfaces.Discovery;

public interface ILocalAppScanner
{
    Task<LocalApp?> ProbeAsync(Uri url, CancellationToken cancellationToken);

    Task<IReadOnlyList<LocalApp>> ScanAsync(CancellationToken cancellationToken);
}
