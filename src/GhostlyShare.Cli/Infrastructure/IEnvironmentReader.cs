/*
 * Abstraction for looking up an environment variable by name; the result may be null.
 */
namespace GhostlyShare.Cli.Infrastructure;

public interface IEnvironmentReader
{
    string? GetEnvironmentVariable(string name);
}
