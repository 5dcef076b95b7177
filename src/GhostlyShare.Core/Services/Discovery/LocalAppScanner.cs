/*
 * Finds HTTP apps on this machine. ScanAsync takes every active TCP listener port and probes all
 * of them concurrently through ProbeAsync, keeping only the ports that answer. A probe names the
 * app from its page title and takes the Server header as its fingerprint.
 */
using System.Net.NetworkInformation;

namespace GhostlyShare.Core.Services.Discovery;

public sealed class LocalAppScanner : ILocalAppScanner
{
    private readonly HttpClient _httpClient = new(new SocketsHttpHandler
    {
        SslOptions = { RemoteCertificateValidationCallback = delegate { return true; } }
    })
    {
        // Caps each probe at two seconds. A timeout surfaces as TaskCanceledException, so the
        // probe yields null.
        Timeout = TimeSpan.FromSeconds(2)
    };

    public async Task<LocalApp?> ProbeAsync(Uri url, CancellationToken cancellationToken)
    {
        try
        {
            using var response = await _httpClient.GetAsync(url, cancellationToken);
            var page = await response.Content.ReadAsStringAsync(cancellationToken);
            // Takes the text after the first title tag, matched case-insensitively; an empty title
            // falls back to localhost:port.
            var title = Regex.Match(page, "(?i)<title[^>]*>([^<]*)").Groups[1].Value.Trim();
            var name = title != "" ? title : $"localhost:{url.Port}";
            return new LocalApp(url.Port, url.GetLeftPart(UriPartial.Authority), name, $"{response.Headers.Server}");
        }
        catch (Exception exception) when (exception is HttpRequestException or TaskCanceledException)
        {
            return null;
        }
    }

    public async Task<IReadOnlyList<LocalApp>> ScanAsync(CancellationToken cancellationToken)
    {
        var ports = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Select(listener => listener.Port).Distinct().Order();
        // Task.WhenAll keeps input order, so the result stays sorted by port.
        var apps = await Task.WhenAll(ports.Select(port => ProbeAsync(new Uri($"http://localhost:{port}"), cancellationToken)));
        return apps.OfType<LocalApp>().ToList();
    }
}
