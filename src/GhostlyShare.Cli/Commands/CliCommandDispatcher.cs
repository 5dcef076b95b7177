/*
 * Turns the raw argument list into one exit code. The parser builds an invocation record, and the
 * command object that matches its type runs it. A usage error found while parsing is written to
 * standard error with a hint, and no command runs.
 */
using GhostlyShare.Cli.Exceptions;
using GhostlyShare.Cli.Parsing;

namespace GhostlyShare.Cli.Commands;

public sealed class CliCommandDispatcher(
    ICliParser parser,
    IHelpCommand helpCommand,
    IVersionCommand versionCommand,
    IShareCommand shareCommand,
    IScanCommand scanCommand,
    IDoctorCommand doctorCommand,
    ICloudflareCommand cloudflareCommand,
    IConsoleOutput output) : ICliCommandDispatcher
{
    public async Task<int> RunAsync(IReadOnlyList<string> arguments, CancellationToken cancellationToken = default)
    {
        CliInvocation invocation;
        try
        {
            invocation = parser.Parse(arguments);
        }
        catch (CliUsageException exception)
        {
            output.WriteErrorLine(exception.Message);
            output.WriteErrorLine("Run 'ghs help' for usage.");
            // Exit code 2 marks a command line that could not be parsed; no command has started at
            // this point.
            return 2;
        }

        // CliParser yields only these six invocation kinds, so the last arm receives the
        // CloudflareInvocation.
        return invocation switch
        {
            HelpInvocation help => helpCommand.Run(help),
            VersionInvocation version => versionCommand.Run(version),
            ShareInvocation share => await shareCommand.RunAsync(share, cancellationToken),
            ScanInvocation scan => await scanCommand.RunAsync(scan, cancellationToken),
            DoctorInvocation doctor => await doctorCommand.RunAsync(doctor, cancellationToken),
            _ => await cloudflareCommand.RunAsync((CloudflareInvocation)invocation, cancellationToken)
        };
    }
}
