/*
 * Prints one line to standard output: a fixed product label followed by the provider's version
 * string. It then returns zero, and the invocation argument is never read.
 */
using GhostlyShare.Cli.Infrastructure;
using GhostlyShare.Cli.Parsing;

namespace GhostlyShare.Cli.Commands;

public sealed class VersionCommand : IVersionCommand
{
    private readonly IVersionProvider _versionProvider;
    private readonly IConsoleOutput _output;

    public VersionCommand(IVersionProvider versionProvider, IConsoleOutput output)
    {
        _versionProvider = versionProvider;
        _output = output;
    }

    public int Run(VersionInvocation invocation)
    {
        _output.WriteOutLine("Ghostly Share CLI " + _versionProvider.GetVersion());
        return 0;
    }
}
