/*
 * Serializes a value with default System.Text.Json settings, which produce unindented JSON, and
 * writes it as one stdout line.
 */
using System.Text.Json;

namespace GhostlyShare.Cli.Services;

public sealed class JsonLineWriter(IConsoleOutput output) : IJsonLineWriter
{
    public void Write(object value) => output.WriteOutLine(JsonSerializer.Serialize(value));
}
