/*
 * Maps the argument list onto invocation records. The first word selects the command, and list
 * patterns accept only the exact trailing words each command allows. ParseShare reads share
 * options left to right, folding each word into an immutable ShareInvocation. Every malformed
 * input ends in CliUsageException.
 */
using GhostlyShare.Cli.Exceptions;

namespace GhostlyShare.Cli.Parsing;

public sealed class CliParser : ICliParser
{
    public CliInvocation Parse(IReadOnlyList<string> arguments)
    {
        // Holds everything after the command word; it is empty when no arguments are given.
        var rest = arguments.Skip(1).ToList();
        // No arguments give a null first word, which selects help. A bare "cloudflare" parses as
        // help. "scan --json" gives ScanInvocation(true), while "scan --json x" matches no arm and
        // throws.
        return (arguments.FirstOrDefault(), rest) switch
        {
            (null or "help" or "--help" or "-h", []) => new HelpInvocation(),
            ("version" or "--version", []) => new VersionInvocation(),
            ("scan", [] or ["--json"]) => new ScanInvocation(rest.Count == 1),
            ("doctor", []) => new DoctorInvocation(),
            ("cloudflare", [] or ["help" or "login" or "status" or "logout"]) =>
                new CloudflareInvocation(Enum.Parse<CloudflareCommand>(rest.FirstOrDefault() ?? "help", true)),
            ("share", _) => ParseShare(rest),
            _ => throw new CliUsageException($"Unknown command '{string.Join(' ', arguments)}'.")
        };
    }

    private static ShareInvocation ParseShare(List<string> words)
    {
        var invocation = new ShareInvocation();
        for (var i = 0; i < words.Count; i++)
        {
            var word = words[i];
            // Value consumes the next word by advancing i, so the loop skips that word. It throws
            // when no word is left.
            string Value() => ++i < words.Count ? words[i] : throw new CliUsageException($"Missing value for {word}.");
            // A repeated option overwrites the earlier value. The first word without a leading '-'
            // becomes the target, and a second such word throws. For example, "3000 --expires 2h"
            // sets Target to 3000 with a two-hour expiry.
            invocation = word switch
            {
                "--json" => invocation with { Json = true },
                "--url-only" => invocation with { UrlOnly = true },
                "--password" => invocation with { PasswordPrompt = true },
                "--password-env" => invocation with { PasswordEnvironmentVariable = Value() },
                "--password-attempts" => invocation with { PasswordAttempts = ParseCount(word, Value()) },
                "--password-session-minutes" => invocation with { PasswordSessionMinutes = ParseCount(word, Value()) },
                "--expires" => invocation with { ExpirationPolicy = ParseDuration(Value()) },
                "--hostname" => invocation with { CustomHostname = Value() },
                _ when !word.StartsWith('-') && invocation.Target == "" => invocation with { Target = word },
                _ => throw new CliUsageException($"Unexpected argument '{word}' for 'share'.")
            };
        }

        // A share command with only options and no target is rejected here.
        return invocation.Target != "" ? invocation : throw new CliUsageException("Missing target for 'share'.");
    }

    /// <summary>
    /// Only whole numbers of 1 or more pass; "0", "-2" and "abc" throw.
    /// </summary>
    private static int ParseCount(string option, string value) => int.TryParse(value, out var count) && count >= 1
        ? count
        : throw new CliUsageException($"{option} needs a whole number of at least 1, not '{value}'.");

    /// <summary>
    /// The value must be one to six digits without a leading zero, then a unit. The unit picks the
    /// multiplier: "90s" is 90 seconds, and "2h" is 2 × 3600 = 7200 seconds.
    /// </summary>
    private static TimeSpan ParseDuration(string value) => Regex.IsMatch(value, "^[1-9][0-9]{0,5}[smhd]$")
        ? TimeSpan.FromSeconds(long.Parse(value[..^1]) * new[] { 1, 60, 3600, 86400 }["smhd".IndexOf(value[^1])])
        : throw new CliUsageException($"--expires needs a duration such as 90s, 30m, 2h or 1d, not '{value}'.");
}
