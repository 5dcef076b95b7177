/*
 * Signals a malformed command line; the dispatcher catches it and returns exit code 2.
 */
namespace GhostlyShare.Cli.Exceptions;

public sealed class CliUsageException(string message) : Exception(message);
