/*
 * Abstraction for reading one key press, with an intercept flag passed by the caller.
 */
namespace GhostlyShare.Cli.Infrastructure;

public interface IConsoleKeyReader
{
    ConsoleKeyInfo ReadKey(bool intercept);
}
