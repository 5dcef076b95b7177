namespace GhostlyShare.Cli.Infrastructure;

public sealed class EnvironmentReader : IEnvironmentReader
{
    public string? GetEnvironmentVariable(string name)
    {
        return Environment.GetEnvironmentVariable(name);
    }
}
