/*
 * Reads one environment variable, returning null when it is not set.
 */
namespace GhostlyShare.Cli.Infrastructure;

public sealed class EnvironmentReader : IEnvironmentReader
{
    public string? GetEnvironmentVariable(string name) => Environment.GetEnvironmentVariable(name);
}
