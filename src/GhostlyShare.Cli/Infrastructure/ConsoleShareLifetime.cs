/*
 * Waits until SIGINT or SIGTERM arrives. If the token is cancelled first, WaitAsync throws
 * OperationCanceledException instead.
 */
using System.Runtime.InteropServices;

namespace GhostlyShare.Cli.Infrastructure;

public sealed class ConsoleShareLifetime : IShareLifetime
{
    public async Task WaitForStopAsync(CancellationToken cancellationToken)
    {
        // Continuations run asynchronously, so the awaiting caller does not resume inside the
        // signal handler.
        var stopped = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        void Stop(PosixSignalContext context)
        {
            // Setting Cancel suppresses the default termination, so the process keeps running and
            // the caller can shut the share down itself.
            context.Cancel = true;
            stopped.TrySetResult();
        }

        using var interrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, Stop);
        using var terminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, Stop);
        await stopped.Task.WaitAsync(cancellationToken);
    }
}
