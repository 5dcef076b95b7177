namespace GhostlyShare.Cli.Parsing;

public abstract record CliInvocation;

public sealed record HelpInvocation : CliInvocation;

public sealed record VersionInvocation : CliInvocation;

public sealed record DoctorInvocation : CliInvocation;

public sealed record ScanInvocation(bool Json) : CliInvocation;

public sealed record CloudflareInvocation(CloudflareCommand Command) : CliInvocation;

public sealed record ShareInvocation : CliInvocation
{
    public string Target { get; init; } = string.Empty;

    public bool Json { get; init; }

    public bool UrlOnly { get; init; }

    public string? CustomHostname { get; init; }

    public bool PasswordPrompt { get; init; }

    public string? PasswordEnvironmentVariable { get; init; }

    public int PasswordAttempts { get; init; } = 5;

    public int PasswordSessionMinutes { get; init; } = 60;

    public TimeSpan? ExpirationPolicy { get; init; }
}
