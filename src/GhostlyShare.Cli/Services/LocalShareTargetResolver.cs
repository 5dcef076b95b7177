/*
 * Normalizes a share target into an absolute http(s) URL, probes it, and builds a LocalShareTarget
 * from the app that answers.
 */
namespace GhostlyShare.Cli.Services;

public sealed class LocalShareTargetResolver(ILocalAppScanner scanner) : ILocalShareTargetResolver
{
    public async Task<LocalShareTarget> ResolveAsync(string target, CancellationToken cancellationToken = default)
    {
        var url = int.TryParse(target, out _) ? $"http://localhost:{target}"
            : target.Contains("://") ? target
            : target.Contains(':') ? $"http://{target}"
            : "";
        // Rejects unparsable URLs, schemes other than http and https, and port 0.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || uri.Scheme is not ("http" or "https") || uri.Port < 1)
        {
            throw new ArgumentException($"'{target}' is not a port, host:port or http(s) URL.");
        }

        var app = await scanner.ProbeAsync(uri, cancellationToken)
            ?? throw new InvalidOperationException($"Nothing is answering at {uri.GetLeftPart(UriPartial.Authority)}.");
        // Certificate errors are tolerated only for https on a loopback host.
        return new LocalShareTarget(uri.Port, app.Url, uri.Scheme == "https" && uri.IsLoopback, app.Fingerprint, app.Name);
    }
}
