namespace GhostlyShare.Cli.Parsing;

public sealed record VersionInvocation : CliInvocation;
