/*
 * Abstraction over output and error writers, plus line helpers whose text defaults to empty.
 */
namespace GhostlyShare.Cli.Infrastructure;

public interface IConsoleOutput
{
    TextWriter Out { get; }

    TextWriter Error { get; }

    void WriteOutLine(string value = "");

    void WriteErrorLine(string value = "");
}
