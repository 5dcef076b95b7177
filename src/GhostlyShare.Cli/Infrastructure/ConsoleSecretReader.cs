/*
 * Reads a secret after writing its prompt to standard error. From redirected input it takes one
 * line; from a terminal it collects keys without echo until Enter.
 */
namespace GhostlyShare.Cli.Infrastructure;

public sealed class ConsoleSecretReader(IConsoleKeyReader keyReader, IConsoleOutput output) : ISecretReader
{
    public async Task<string?> ReadSecretAsync(string prompt, CancellationToken cancellationToken = default)
    {
        output.Error.Write(prompt);
        var secret = new StringBuilder();
        // Piped input has no keys to intercept. At end of input the null line appends nothing,
        // which gives an empty string.
        if (Console.IsInputRedirected)
        {
            secret.Append(await Console.In.ReadLineAsync(cancellationToken));
        }
        else
        {
            for (var key = keyReader.ReadKey(true); key.Key != ConsoleKey.Enter; key = keyReader.ReadKey(true))
            {
                // Backspace removes the last character. On an empty buffer, Backspace is a control
                // character and is ignored.
                if (key.Key == ConsoleKey.Backspace && secret.Length > 0)
                {
                    secret.Length--;
                }
                else if (!char.IsControl(key.KeyChar))
                {
                    secret.Append(key.KeyChar);
                }
            }
        }

        // Ends the prompt line, because the typed keys were never echoed.
        output.WriteErrorLine();
        return secret.ToString();
    }
}
