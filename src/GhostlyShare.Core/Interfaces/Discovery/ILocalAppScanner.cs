using GhostlyShare.Core.Models.Discovery;

namespace GhostlyShare.Core.Interfaces.Discovery;

public interface ILocalAppScanner
{
    Task<LocalApp?> ProbeAsync(Uri url, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<LocalApp>> ScanAsync(CancellationToken cancellationToken = default);
}
