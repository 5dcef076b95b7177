namespace GhostlyShare.Cli.Parsing;

public sealed record CloudflareInvocation(CloudflareCommand Command) : CliInvocation;
