/*
 * Lists HTTP apps found on local listening ports and always returns 0. Output is either text lines
 * or one JSON object per line.
 */
using GhostlyShare.Cli.Parsing;
using GhostlyShare.Cli.Services;

namespace GhostlyShare.Cli.Commands;

public sealed class ScanCommand(ILocalAppScanner scanner, IJsonLineWriter jsonLineWriter, IConsoleOutput output) : IScanCommand
{
    public async Task<int> RunAsync(ScanInvocation invocation, CancellationToken cancellationToken = default)
    {
        var apps = await scanner.ScanAsync(cancellationToken);
        // The "nothing found" message appears only in text mode, so JSON output stays empty when
        // no app answers.
        if (apps.Count == 0 && !invocation.Json)
        {
            output.WriteOutLine("No local apps found.");
        }

        foreach (var app in apps)
        {
            if (invocation.Json)
            {
                // The anonymous object's property names become the JSON keys as written: port,
                // url, name.
                jsonLineWriter.Write(new { port = app.Port, url = app.Url, name = app.Name });
            }
            else
            {
                output.WriteOutLine($"{app.Port}  {app.Url}  {app.Name}");
            }
        }

        return 0;
    }
}
