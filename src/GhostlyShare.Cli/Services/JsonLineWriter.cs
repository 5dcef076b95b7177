using System.Text.Json;
using GhostlyShare.Cli.Infrastructure;

namespace GhostlyShare.Cli.Services;

public sealed class JsonLineWriter(IConsoleOutput output) : IJsonLineWriter
{
    public void Write(object value)
    {
        output.WriteOutLine(JsonSerializer.Serialize(value));
    }
}
