/*
 * Supplies the version string that VersionCommand prints after its product label.
 */
namespace GhostlyShare.Cli.Infrastructure;

public interface IVersionProvider
{
    string GetVersion();
}
