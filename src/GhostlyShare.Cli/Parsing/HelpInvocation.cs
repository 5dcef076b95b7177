namespace GhostlyShare.Cli.Parsing;

public sealed record HelpInvocation : CliInvocation;
