/*
 * Reports the program's version as the first three parts of its assembly version.
 */
namespace GhostlyShare.Cli.Infrastructure;

public sealed class AssemblyVersionProvider : IVersionProvider
{
    public string GetVersion() => typeof(AssemblyVersionProvider).Assembly.GetName().Version!.ToString(3);
}
