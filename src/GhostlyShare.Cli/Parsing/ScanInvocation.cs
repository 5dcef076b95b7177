namespace GhostlyShare.Cli.Parsing;

public sealed record ScanInvocation(bool Json) : CliInvocation;
