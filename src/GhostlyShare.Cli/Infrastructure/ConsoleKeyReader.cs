/*
 * Passes key reads straight to Console.ReadKey; with intercept true the key is not echoed.
 */
namespace GhostlyShare.Cli.Infrastructure;

public sealed class ConsoleKeyReader : IConsoleKeyReader
{
    public ConsoleKeyInfo ReadKey(bool intercept) => Console.ReadKey(intercept);
}
