/*
 * Each parsed command line is an immutable record, one type per command, and the dispatcher
 * matches on that type.
 */
namespace GhostlyShare.Cli.Parsing;

public abstract record CliInvocation;

public sealed record HelpInvocation : CliInvocation;

public sealed record VersionInvocation : CliInvocation;

public sealed record DoctorInvocation : CliInvocation;

public sealed record ScanInvocation(bool Json) : CliInvocation;

public sealed record CloudflareInvocation(CloudflareCommand Command) : CliInvocation;

/// <summary>
/// An empty Target means no target was given. A null ExpirationPolicy makes the expiration
/// scheduler return no lease.
/// </summary>
public sealed record ShareInvocation(
    string Target = "",
    bool Json = false,
    bool UrlOnly = false,
    string? CustomHostname = null,
    bool PasswordPrompt = false,
    string? PasswordEnvironmentVariable = null,
    int PasswordAttempts = 5,
    int PasswordSessionMinutes = 60,
    TimeSpan? ExpirationPolicy = null) : CliInvocation;
