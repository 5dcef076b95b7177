/*
 * Stores a Cloudflare API token, lists zones, checks hostnames and publishes a local site under a
 * custom hostname through a named tunnel plus a CNAME record. Every API call goes through
 * SendAsync, which authenticates with the saved token or an explicit one and unwraps Cloudflare's
 * success/result envelope. CheckHostnameAsync keeps the DNS record it found in shared state, and
 * PublishAsync later uses it to choose between creating and overwriting the record, so the check
 * must run first. PublishAsync records every tunnel, process and password gate it starts;
 * CleanupAllAsync kills the processes, deletes the created API objects with DNS records first,
 * then disposes the gates.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using GhostlyShare.Hosting.Interfaces.CustomDomains;
using GhostlyShare.Hosting.Models.CustomDomains;
using GhostlyShare.Hosting.Services.Sharing;

namespace GhostlyShare.Hosting.Services.CustomDomains;

public sealed class CloudflareCustomDomainProvider : ICustomDomainProvider, ICustomDomainSessionCleanupService
{
    /// <summary>
    /// The token sits in the user's application-data folder (XDG_CONFIG_HOME on Linux);
    /// SaveCredentialAsync limits it to owner read/write off Windows.
    /// </summary>
    private readonly string _tokenPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ghostly-share", "cloudflare-token");
    /// <summary>
    /// The base address can be overridden by an environment variable, which the tests point at a
    /// stub server; the trailing slash matters because relative paths such as "zones" are resolved
    /// against it.
    /// </summary>
    private readonly HttpClient _httpClient = new()
    {
        BaseAddress = new(Environment.GetEnvironmentVariable("GHOSTLY_SHARE_CLOUDFLARE_API_URL") ?? "https://api.cloudflare.com/client/v4/")
    };
    /// <summary>
    /// API paths to DELETE on cleanup, in order; DNS records are inserted at the front so they are
    /// removed before the tunnel they point to.
    /// </summary>
    private readonly List<string> _createdPaths = [];
    private readonly List<Process> _processes = [];
    private readonly List<WebApplication> _gates = [];
    /// <summary>
    /// Record found by the latest CheckHostnameAsync; null means PublishAsync creates a new record
    /// instead of replacing one.
    /// </summary>
    private JsonNode? _existingRecord;

    public Task<bool> HasSavedCredentialAsync(CancellationToken cancellationToken) => Task.FromResult(File.Exists(_tokenPath));

    public async Task SaveCredentialAsync(string token, CancellationToken cancellationToken)
    {
        // Verifies the new token before anything is written, so SendAsync's exception on refusal
        // keeps a rejected token from being saved.
        await SendAsync("GET", "user/tokens/verify", null, cancellationToken, token);
        Directory.CreateDirectory(Path.GetDirectoryName(_tokenPath)!);
        File.WriteAllText(_tokenPath, token);
        if (!OperatingSystem.IsWindows())
        {
            File.SetUnixFileMode(_tokenPath, UnixFileMode.UserRead | UnixFileMode.UserWrite);
        }
    }

    public Task DeleteCredentialAsync(CancellationToken cancellationToken)
    {
        File.Delete(_tokenPath);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Each zone keeps its id, its name and its account id; the account id later forms the
    /// tunnel-creation path.
    /// </summary>
    public async Task<IReadOnlyList<CustomDomainZone>> GetZonesAsync(CancellationToken cancellationToken) => (await SendAsync("GET", "zones", null, cancellationToken)).AsArray().Select(zone => new CustomDomainZone($"{zone!["id"]}", $"{zone["name"]}", $"{zone["account"]!["id"]}")).ToList();

    public async Task<CustomDomainHostnameCheck> CheckHostnameAsync(CustomDomainZone zone, string hostnameLabel, CancellationToken cancellationToken)
    {
        // An empty label means the zone apex: "demo" in "example.test" gives "demo.example.test",
        // while "" gives "example.test".
        var fullHostname = hostnameLabel == "" ? zone.Name : $"{hostnameLabel}.{zone.Name}";
        var record = _existingRecord = (await SendAsync("GET", $"zones/{zone.Id}/dns_records?name={fullHostname}", null, cancellationToken)).AsArray().FirstOrDefault();
        // Only the first matching record counts: none gives Available, a CNAME ending in
        // ".cfargotunnel.com" gives AlreadyExists (later overwritten by PUT), and anything else,
        // such as an A record, gives Taken.
        var status = record is null ? CustomDomainHostnameCheckStatus.Available
            : $"{record["type"]}" == "CNAME" && $"{record["content"]}".EndsWith(".cfargotunnel.com") ? CustomDomainHostnameCheckStatus.AlreadyExists
            : CustomDomainHostnameCheckStatus.Taken;
        var message = $"'{fullHostname}' already has a DNS record of type {record?["type"]}.";
        return new CustomDomainHostnameCheck(status, hostnameLabel, fullHostname, status == CustomDomainHostnameCheckStatus.Taken ? message : null);
    }

    public async Task<TunnelResult> PublishAsync(CustomDomainPublishSelection selection, CancellationToken cancellationToken)
    {
        TunnelRequest request = selection.Request;
        // With a password, a local gate is started and its first URL becomes the tunnel's origin,
        // so visitors reach the gate before the site; the tunnel name still uses the original
        // request's StableKey.
        if (request.PasswordProtection.IsEnabled)
        {
            _gates.Add(await PasswordGate.StartAsync(request));
            request = request with { OriginUrl = _gates[^1].Urls.First() };
        }

        var tunnels = $"accounts/{selection.Zone.AccountId}/cfd_tunnel";
        // 32 random bytes, base64-encoded; the same secret goes to the API and into the run token
        // below.
        var secret = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
        var tunnel = new { name = $"ghostly-share-{selection.Request.StableKey}", tunnel_secret = secret, config_src = "local" };
        var tunnelId = $"{(await SendAsync("POST", tunnels, tunnel, cancellationToken))["id"]}";
        // Recorded at once, so cleanup deletes the tunnel even if a later step throws.
        _createdPaths.Add($"{tunnels}/{tunnelId}");

        // The run token is JSON holding the account id, tunnel id and secret under keys a, t and
        // s, base64-encoded for cloudflared's --token argument.
        var token = JsonSerializer.SerializeToUtf8Bytes(new { a = selection.Zone.AccountId, t = tunnelId, s = secret });
        _processes.Add(CloudflaredProcess.StartTunnel(request, "run", "--token", Convert.ToBase64String(token)));
        // Blocks until cloudflared reports a registered connection, so the CNAME is only written
        // once the tunnel is up.
        await CloudflaredProcess.WaitForOutputAsync(_processes[^1], "Registered tunnel connection", cancellationToken);

        var records = $"zones/{selection.Zone.Id}/dns_records";
        var body = new { type = "CNAME", name = selection.FullHostname, content = $"{tunnelId}.cfargotunnel.com", proxied = true };
        // PUT replaces the record CheckHostnameAsync found; otherwise a new proxied CNAME is
        // created.
        var record = _existingRecord is null
            ? await SendAsync("POST", records, body, cancellationToken)
            : await SendAsync("PUT", $"{records}/{_existingRecord["id"]}", body, cancellationToken);
        _createdPaths.Insert(0, $"{records}/{record["id"]}");
        return new TunnelResult($"https://{selection.FullHostname}");
    }

    public async Task CleanupAllAsync(CancellationToken cancellationToken)
    {
        // Processes are killed with their child trees first, then API objects are deleted in list
        // order, then the gates are disposed.
        _processes.ForEach(process => process.Kill(true));
        foreach (var path in _createdPaths)
        {
            await SendAsync("DELETE", path, null, cancellationToken);
        }

        foreach (var gate in _gates)
        {
            await gate.DisposeAsync();
        }
    }

    private async Task<JsonNode> SendAsync(string method, string path, object? body, CancellationToken cancellationToken, string? token = null)
    {
        using var request = new HttpRequestMessage(new HttpMethod(method), path);
        // An explicit token is used only when saving a credential; every other call reads the
        // saved file again.
        request.Headers.Authorization = new("Bearer", token ?? File.ReadAllText(_tokenPath));
        request.Content = body is null ? null : new StringContent(JsonSerializer.Serialize(body), null, "application/json");
        using var response = await _httpClient.SendAsync(request, cancellationToken);
        // The body is parsed whatever the HTTP status is; the envelope's success flag alone
        // decides the outcome.
        var answer = JsonNode.Parse(await response.Content.ReadAsStringAsync(cancellationToken))!;
        var errors = answer["errors"]!.AsArray().Select(error => error!["message"]);
        // Returns the result node, an object or an array, or throws with the path and all error
        // messages joined by "; ".
        return (bool)answer["success"]! ? answer["result"]! : throw new InvalidOperationException($"Cloudflare refused {path}: {string.Join("; ", errors)}");
    }
}
