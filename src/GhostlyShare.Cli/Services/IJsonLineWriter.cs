/*
 * Contract with a single Write method that accepts a value of any type.
 */
namespace GhostlyShare.Cli.Services;

public interface IJsonLineWriter
{
    void Write(object value);
}
