using System.Diagnostics;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

namespace GhostlyShare.Cli.Tests;

public sealed class GhsTests : IDisposable
{
    private static readonly string Stubs = Path.GetFullPath(AppContext.BaseDirectory + "../../../../../stubs");
    private readonly string _config = Directory.CreateTempSubdirectory().FullName;
    private readonly List<Process> _processes = [];
    private readonly HttpClient _http = new(new HttpClientHandler { UseCookies = false });
    private string? _api;

    [Fact]
    public void VersionPrintsTheProductVersion()
    {
        Assert.Equal("0 Ghostly Share CLI 0.1.0\n", Run("ghs --version"));
    }

    [Fact]
    public void HelpShowsEveryCommandAndUsageErrorsExitTwo()
    {
        Assert.Matches("(?s)^0 .*share <port.*scan.*doctor.*cloudflare.*--url-only.*--password-env.*--expires.*--hostname", Run("ghs help"));
        Assert.Equal("2 Unknown command 'frobnicate'.\nRun 'ghs help' for usage.\n", Run("ghs frobnicate"));
        Assert.StartsWith("2 Missing target", Run("ghs share"));
        Assert.StartsWith("2 --expires needs a duration such as 90s, 30m, 2h or 1d, not 'soon'.", Run("ghs share 3000 --expires soon"));
        Assert.StartsWith("2 --password-attempts needs a whole number of at least 1, not '0'.", Run("ghs share 3000 --password-attempts 0"));
    }

    [Fact]
    public void ShareServesTheOriginUntilSigint()
    {
        var share = Start($"ghs share {Origin()} --json");
        var url = PublicUrl(share, "starting", "ready");
        Assert.Contains("Demo Shop", _http.GetStringAsync(url).Result);
        Interrupt(share, "stopping", "stopped");
        Assert.Equal(0, share.ExitCode);
        Assert.ThrowsAny<Exception>(() => _http.GetStringAsync(url).Result);
    }

    [Fact]
    public void ShareStopsByItselfWhenItExpires()
    {
        Assert.Matches("(?s)^0 .*\"ready\".*\"expiresAtUtc\".*\"stopping\".*\"stopped\"", Run($"ghs share {Origin()} --json --expires 2s"));
    }

    [Fact]
    public void ShareRefusesBadTargetsAndOptionsAndAMissingCloudflared()
    {
        var port = Origin();
        Assert.Equal("1 Nothing is answering at http://localhost:1.\n", Run("ghs share 1"));
        Assert.Equal("1 --json and --url-only cannot be combined.\n", Run($"ghs share {port} --json --url-only"));
        Assert.StartsWith("1 'abc' is not a port", Run("ghs share abc"));
        Assert.Equal("1 cloudflared was not found on PATH.\n", Run($"PATH=/usr/bin:/bin ghs share {port}"));
    }

    [Fact]
    public void PasswordGateWantsThePasswordOrItsCookieAndLocksOut()
    {
        var url = PublicUrl(Start($"SHARE_PW=correct-horse ghs share {Origin()} --json --password-env SHARE_PW --password-attempts 2"), "starting", "ready");
        Assert.Equal(HttpStatusCode.Unauthorized, Get(url).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, Get(url, "Authorization", Basic("wrong-horse")).StatusCode);
        var right = Get(url, "Authorization", Basic("correct-horse"));
        Assert.Contains("Demo Shop", right.Content.ReadAsStringAsync().Result);
        var cookie = right.Headers.GetValues("Set-Cookie").Single().Split(';')[0];
        Assert.StartsWith("ghs_session=", cookie);
        Assert.Equal(HttpStatusCode.OK, Get(url, "Cookie", cookie).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, Get(url, "Authorization", Basic("other-horse")).StatusCode);
        Assert.Equal(HttpStatusCode.TooManyRequests, Get(url, "Authorization", Basic("correct-horse")).StatusCode);
    }

    [Fact]
    public void PasswordPromptAndPolicyRefuseBadPasswords()
    {
        var share = $"ghs share {Origin()} --password";
        Assert.Equal("1 Password: \nConfirm password: \nPassword confirmation does not match.\n", Run(share, "correct-horse\ncorrect-house\n"));
        Assert.Equal("1 Password: \nPassword must be at least 8 characters long.\n", Run(share, "short\n"));
        Assert.Equal("1 Environment variable 'MISSING' is missing.\n", Run(share + "-env MISSING"));
    }

    [Fact]
    public void ScanListsTheLocalAppsWithTheirTitles()
    {
        var scan = $"unshare -n bash -c \"ip link set lo up; python3 -m http.server 8123 -d {Site()} >/dev/null 2>&1 & sleep 1; ghs scan --json; kill %1\"";
        Assert.Equal("0 {\"port\":8123,\"url\":\"http://localhost:8123\",\"name\":\"Demo Shop\"}\n", Run(scan));
    }

    [Fact]
    public void DoctorReportsCloudflaredAndTheToken()
    {
        Assert.Equal("0 cloudflared: cloudflared version 0.0.0 (ghs stand-in)\nCloudflare token: not saved (needed for --hostname; run 'ghs cloudflare login')\n", Run("ghs doctor"));
        Assert.StartsWith("1 cloudflared: not found on PATH.\n", Run("PATH=/usr/bin:/bin ghs doctor"));
    }

    [Fact]
    public void CloudflareLoginStatusAndLogoutManageTheToken()
    {
        StartApi();
        Assert.Equal("1 No Cloudflare token is saved.\n", Run("ghs cloudflare status"));
        Assert.EndsWith("Cloudflare refused GET user/tokens/verify: Invalid API Token\n", Run("ghs cloudflare login", "wrong\n"));
        Assert.StartsWith("0 Cloudflare token saved.", Run("ghs cloudflare login", "t0k3n\n"));
        Assert.Equal(UnixFileMode.UserRead | UnixFileMode.UserWrite, File.GetUnixFileMode($"{_config}/ghostly-share/cloudflare-token"));
        Assert.Equal("0 Cloudflare token: saved\nZone: example.test\n", Run("ghs cloudflare status"));
        Run("ghs cloudflare logout");
        Assert.StartsWith("1 No Cloudflare token", Run("ghs cloudflare status"));
    }

    [Fact]
    public void CustomHostnameShareCreatesThenDeletesTheRecordAndTunnel()
    {
        StartApi();
        Run("ghs cloudflare login", "t0k3n\n");
        var share = Start($"ghs share {Origin()} --hostname demo.example.test --json");
        Assert.Equal("https://demo.example.test", PublicUrl(share, "starting", "dns_creating", "dns_ready", "ready"));
        var zone = Api("GET", "zones")[0]!;
        var records = $"zones/{zone["id"]}/dns_records?name=demo.example.test";
        var record = Api("GET", records)[0]!;
        Assert.Matches("^CNAME .{36}\\.cfargotunnel\\.com true$", $"{record["type"]} {record["content"]} {record["proxied"]}");
        Interrupt(share, "stopping", "dns_deleted", "stopped");
        Assert.Empty(Api("GET", records).AsArray());
        Assert.Throws<HttpRequestException>(() => Api("DELETE", $"accounts/{zone["account"]!["id"]}/cfd_tunnel/{$"{record["content"]}"[..36]}"));
    }

    [Fact]
    public void CustomHostnameRefusesOtherZonesAndTakenNames()
    {
        StartApi();
        Run("ghs cloudflare login", "t0k3n\n");
        var share = $"ghs share {Origin()} --hostname ";
        Assert.Equal("1 No Cloudflare zone matches 'demo.other.test'.\n", Run(share + "demo.other.test"));
        Api("POST", $"zones/{Api("GET", "zones")[0]!["id"]}/dns_records", "{\"type\":\"A\",\"name\":\"www.example.test\"}");
        Assert.Equal("1 'www.example.test' is taken by a DNS record of type A; choose another hostname.\n", Run(share + "www.example.test"));
    }

    public void Dispose()
    {
        _processes.ForEach(process => process.Kill(true));
    }

    private Process Start(string command)
    {
        var info = new ProcessStartInfo("env", command.Replace("ghs ", $"dotnet {AppContext.BaseDirectory}ghs.dll "))
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        info.Environment["PATH"] = $"{Stubs}:{info.Environment["PATH"]}";
        info.Environment["XDG_CONFIG_HOME"] = _config;
        info.Environment["GHOSTLY_SHARE_CLOUDFLARE_API_URL"] = _api;
        _processes.Add(Process.Start(info)!);
        return _processes[^1];
    }

    private string Run(string command, string input = "")
    {
        var process = Start(command);
        process.StandardInput.Write(input);
        process.StandardInput.Close();
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return $"{process.ExitCode} {output}{error.Result}";
    }

    private static string PublicUrl(Process share, params string[] events)
    {
        var lines = events.Select(_ => JsonNode.Parse(share.StandardOutput.ReadLine()!)!).ToList();
        Assert.Equal(events, lines.Select(line => $"{line["event"]}"));
        return $"{lines[^1]["publicUrl"]}";
    }

    private static void Interrupt(Process share, params string[] events)
    {
        Process.Start("kill", $"-INT {share.Id}").WaitForExit();
        Assert.Equal(string.Join('\n', events), Regex.Replace(share.StandardOutput.ReadToEnd(), "{\"event\":\"(\\w+)\".*}", "$1").Trim());
        share.WaitForExit();
    }

    private HttpResponseMessage Get(string url, string header = "Accept", string value = "*/*")
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        request.Headers.Add(header, value);
        return _http.Send(request);
    }

    private static string Basic(string password)
    {
        return "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("user:" + password));
    }

    private JsonNode Api(string method, string path, string? body = null)
    {
        using var request = new HttpRequestMessage(new(method), _api + path) { Content = body is null ? null : new StringContent(body) };
        request.Headers.Authorization = new("Bearer", "t0k3n");
        return JsonNode.Parse(_http.Send(request).EnsureSuccessStatusCode().Content.ReadAsStream())!["result"]!;
    }

    private static string Site()
    {
        var site = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText($"{site}/index.html", "<title>Demo Shop</title>");
        return site;
    }

    private string Origin()
    {
        var origin = Start($"python3 -u -m http.server 0 -b 127.0.0.1 -d {Site()}");
        return Regex.Match(origin.StandardOutput.ReadLine()!, "port (\\d+)").Groups[1].Value;
    }

    private void StartApi()
    {
        var api = Start($"python3 -u {Stubs}/cloudflare_api.py --port 0 --token t0k3n --zone example.test");
        _api = api.StandardOutput.ReadLine()!.Split(' ')[^1];
    }
}
