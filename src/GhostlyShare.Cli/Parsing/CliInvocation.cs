namespace GhostlyShare.Cli.Parsing;

public abstract record CliInvocation;
