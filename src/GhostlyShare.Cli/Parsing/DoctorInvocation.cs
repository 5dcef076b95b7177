namespace GhostlyShare.Cli.Parsing;

public sealed record DoctorInvocation : CliInvocation;
