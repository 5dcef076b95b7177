/*
 * Runs the ghs CLI end to end through bash, in a temporary config directory with stub executables
 * first on PATH, and checks output prefixed with the exit code. Start launches each command with
 * stderr merged, an index.html written and the config and API locations exported; Run waits for it
 * and returns "exitcode output". Share runs a --json share in the background, waits for "ready",
 * runs commands against its URL, sends SIGINT and prints the exit status and the share's event
 * log. Origin and StartApi spawn Python servers on port 0 and read back their addresses; Dispose
 * kills every process that was started.
 */
using Xunit;

namespace GhostlyShare.Cli.Tests;

public sealed class GhsTests : IDisposable
{
    /// <summary>
    /// Walks five levels up from the test output directory to the stubs folder.
    /// </summary>
    private static readonly string Stubs = Path.GetFullPath(AppContext.BaseDirectory + "../../../../../stubs");
    /// <summary>
    /// A fresh directory per test instance serves as working directory, origin content and
    /// XDG_CONFIG_HOME, so a saved token lands in ghostly-share/cloudflare-token inside it.
    /// </summary>
    private readonly string _config = Directory.CreateTempSubdirectory().FullName;
    private readonly List<Process> _processes = [];
    /// <summary>
    /// Placeholder API URL until StartApi replaces it with the stub server's address.
    /// </summary>
    private string _api = "http://localhost/";

    [Fact]
    public void VersionPrintsTheProductVersion()
    {
        Assert.Equal("0 Ghostly Share CLI 0.1.0\n", Run("ghs --version"));
    }

    [Fact]
    public void HelpShowsEveryCommandAndUsageErrorsExitTwo()
    {
        Assert.Matches("(?s)^0 .*share <.*scan.*doctor.*cloudflare.*--password-env.*--expires.*--hostname", Run("ghs help"));
        // Each bad invocation must exit 2 and quote its last word, e.g. "share 1 --expires soon"
        // must mention 'soon' and plain "share" must mention 'share'.
        foreach (var arguments in new[] { "frobnicate", "share", "share 1 --expires soon", "share 1 --password-attempts 0" })
        {
            Assert.Matches($"^2 .*'{arguments.Split(' ')[^1]}'.*\nRun 'ghs help' for usage.\n$", Run("ghs " + arguments));
        }
    }

    [Fact]
    public void ShareServesTheOriginUntilSigint()
    {
        // The first curl prints the page title; after SIGINT the share exits 0, and the next
        // curl's exit code is 7 because nothing accepts the connection any more.
        Assert.Matches("(?s)^0 <title>Demo Shop</title>\n.*stopped 0\n.*starting.*ready.*stopping.*stopped.*\n7\n", Share($"ghs share {Origin()}", "curl -s $url", "curl -s $url; echo $?"));
    }

    [Fact]
    public void ShareStopsByItselfWhenItExpires()
    {
        Assert.Matches("(?s)^0 .*\"ready\".*\"expiresAtUtc\".*\"stopped\"", Run($"ghs share {Origin()} --json --expires 2s"));
    }

    [Fact]
    public void ShareRefusesBadTargetsAndOptionsAndAMissingCloudflared()
    {
        var port = Origin();
        // Port 1 is expected to have no listener, and PATH=/bin hides the stub cloudflared.
        var expected = "^1 Nothing is answering at http://localhost:1.\n1\n--json and --url-only cannot be combined.\n1\n'abc' is not .*\n1\ncloudflared was not found on PATH.\n$";
        Assert.Matches(expected, Run($"ghs share 1; echo $?; ghs share {port} --json --url-only; echo $?; ghs share abc; echo $?; PATH=/bin ghs share {port}"));
    }

    [Fact]
    public void PasswordGateWantsThePasswordOrItsCookieAndLocksOut()
    {
        // Tries no credentials, a wrong password, the right one while saving cookies, the cookie,
        // a forged cookie and another wrong one; with --password-attempts 2 the final correct
        // password gets 429, and grep confirms the session cookie reached the jar.
        var tries = "for a in '' '-u u:wrong-horse' '-u u:correct-horse -c jar' '-b jar' '-b ghs_session=forged' '-u u:bad-horse' '-u u:correct-horse'; do curl -s -o /dev/null -w '%{http_code} ' $a $url; done; grep -o ghs_session jar";
        Assert.Matches("(?s)^0 401 401 200 200 401 401 429 ghs_session\n.*stopped 0", Share($"PW=correct-horse ghs share {Origin()} --password-env PW --password-attempts 2", tries));
    }

    [Fact]
    public void PasswordPromptAndPolicyRefuseBadPasswords()
    {
        var share = $"ghs share {Origin()} --password";
        var expected = "(?s)^1 .*\nConfirm password: \nPassword confirmation does not match.\n1\n.*at least 8 characters long.\n1\nEnvironment variable 'MISSING' is missing.\n$";
        // Here-strings answer the prompts: a mismatched confirmation, a password shorter than 8
        // characters, then a missing environment variable.
        Assert.Matches(expected, Run($"{share} <<< $'correct-horse\\ncorrect-house'; echo $?; {share} <<< short; echo $?; {share}-env MISSING"));
    }

    [Fact]
    public void ScanListsTheLocalAppsWithTheirTitles()
    {
        // unshare -n gives a private network namespace with only loopback, so the scan can find
        // just the Python server on 8123, which serves the generated index.html.
        var scan = "unshare -n bash -c 'ip link set lo up; python3 -m http.server 8123 &>/dev/null & sleep 2; ghs scan --json; kill %1'";
        Assert.Equal("0 {\"port\":8123,\"url\":\"http://localhost:8123\",\"name\":\"Demo Shop\"}\n", Run(scan));
    }

    [Fact]
    public void DoctorReportsCloudflaredAndTheToken()
    {
        // Runs once with the stub cloudflared and no token, then without cloudflared on PATH,
        // which must exit 1.
        Assert.Matches("^0 cloudflared: cloudflared version .*\nCloudflare token: not saved .*\ncloudflared: not found on PATH.\n.*\n1\n$", Run("ghs doctor; PATH=/bin ghs doctor; echo $?"));
    }

    [Fact]
    public void CloudflareLoginStatusAndLogoutManageTheToken()
    {
        StartApi();
        // Logout with nothing saved, a rejected token, a status that must exit 1, then a valid
        // login whose token file must have mode -rw-------.
        var steps = "ghs cloudflare logout; ghs cloudflare login <<< wrong; ghs cloudflare status; echo $?; ghs cloudflare login <<< t0k3n";
        var expected = "(?s)^0 .*Invalid API Token\nNo Cloudflare token is saved.\n1\n.*token saved.\n-rw-------\nCloudflare token: saved\nZone: example.test\n$";
        Assert.Matches(expected, Run($"{steps}; stat -c %A ghostly-share/cloudflare-token; ghs cloudflare status"));
    }

    [Fact]
    public void CustomHostnameShareCreatesThenDeletesTheRecord()
    {
        // Lists the stub's records for the hostname, once while the share runs and once after it
        // stops, when the result must be empty.
        var records = $"{Api} {StartApi()}/dns_records?name=demo.example.test";
        // The CNAME content must be a 36-character tunnel id followed by ".cfargotunnel.com".
        var record = "CNAME\", \"name\": \"demo.example.test\", \"content\": \".{36}.cfargotunnel.com\", \"proxied\": true";
        var events = "dns_creating.*dns_ready.*https://demo.example.test.*stopping.*dns_deleted.*stopped";
        Assert.Matches($"(?s)^0 .*{record}.*stopped 0\n.*{events}.*\"result\": \\[\\]", Share($"ghs share {Origin()} --hostname demo.example.test", records, records));
    }

    [Fact]
    public void CustomHostnameRefusesOtherZonesAndTakenNames()
    {
        Run($"{Api} -d '{{\"type\":\"A\",\"name\":\"www.example.test\"}}' {StartApi()}/dns_records");
        var share = $"ghs share {Origin()} --hostname";
        var expected = "1 No Cloudflare zone matches 'demo.other.test'.\n'www.example.test' already has a DNS record of type A.\n";
        Assert.Equal(expected, Run($"{share} demo.other.test; {share} www.example.test"));
    }

    /// <summary>
    /// Curl prefix carrying the stub's accepted token.
    /// </summary>
    private static string Api => "curl -s -H 'Authorization: Bearer t0k3n'";

    public void Dispose()
    {
        // Kills each process with its children, including the origin and API servers.
        _processes.ForEach(process => process.Kill(true));
    }

    private Process Start(string command)
    {
        // exec 2>&1 sends stderr into the captured stdout, so error messages appear in the
        // asserted text.
        var environment = $"exec 2>&1; cd {_config}; echo '<title>Demo Shop</title>' > index.html; export PATH={Stubs}:$PATH XDG_CONFIG_HOME=$PWD GHOSTLY_SHARE_CLOUDFLARE_API_URL={_api}; ";
        // Every "ghs " in the command is replaced with dotnet running the built ghs.dll.
        var arguments = new[] { "-c", environment + command.Replace("ghs ", $"dotnet {AppContext.BaseDirectory}ghs.dll ") };
        _processes.Add(Process.Start(new ProcessStartInfo("bash", arguments) { RedirectStandardOutput = true })!);
        return _processes[^1];
    }

    private string Run(string command)
    {
        var process = Start(command);
        // Reading to the end before waiting keeps a full output pipe from stalling the child.
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return $"{process.ExitCode} {output}";
    }

    private string Share(string command, string whileShared, string afterwards = "")
    {
        return Run($"set -m; {command} --json > share & while kill -0 %1 && ! grep -qs ready share; do sleep 0.2; done; url=$(grep -o 'http://127[^\"]*' share); "
            + $"{whileShared}; kill -INT %1; wait %1; echo stopped $?; cat share; {afterwards}");
    }

    private string Origin()
    {
        // Port 0 lets http.server choose a free port, and -u makes its first line arrive
        // unbuffered so the port can be parsed from it.
        return Regex.Match(Start("exec python3 -u -m http.server 0 -b 127.0.0.1").StandardOutput.ReadLine()!, "port (\\d+)").Groups[1].Value;
    }

    private string StartApi()
    {
        // The stub's first output line ends with its base URL, which later commands use as the API
        // URL, so StartApi must run before them; it then logs in and returns the URL of the first
        // zone id listed.
        _api = Start($"exec python3 -u {Stubs}/cloudflare_api.py --port 0 --token t0k3n --zone example.test").StandardOutput.ReadLine()!.Split(' ')[^1];
        Run("ghs cloudflare login <<< t0k3n");
        return $"{_api}zones/{Regex.Match(Run($"{Api} {_api}zones"), "\"id\": \"(\\w+)").Groups[1]}";
    }
}
