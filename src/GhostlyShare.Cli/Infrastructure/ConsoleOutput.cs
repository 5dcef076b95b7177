/*
 * Writes lines to standard output or standard error through the Console writers.
 */
namespace GhostlyShare.Cli.Infrastructure;

public sealed class ConsoleOutput : IConsoleOutput
{
    public TextWriter Out => Console.Out;

    public TextWriter Error => Console.Error;

    public void WriteOutLine(string value = "") => Out.WriteLine(value);

    public void WriteErrorLine(string value = "") => Error.WriteLine(value);
}
