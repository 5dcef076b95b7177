namespace GhostlyShare.Cli.Exceptions;

public sealed class CliUsageException : Exception
{
    public CliUsageException(string message)
        : base(message)
    {
    }
}
