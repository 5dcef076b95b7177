/*
 * Starts cloudflared with both output streams redirected and waits for an output line that matches
 * a pattern. StartTunnel builds the tunnel command line for a request. WaitForOutputAsync reads
 * both streams until the pattern matches or a stream ends.
 */
using System.ComponentModel;

namespace GhostlyShare.Core.Services.Tunnel;

public static class CloudflaredProcess
{
    public static Process Start(params string[] arguments)
    {
        try
        {
            return Process.Start(new ProcessStartInfo("cloudflared", arguments) { RedirectStandardOutput = true, RedirectStandardError = true })!;
        }
        catch (Win32Exception)
        {
            // A missing executable surfaces as InvalidOperationException, which DoctorCommand
            // catches.
            throw new InvalidOperationException("cloudflared was not found on PATH.");
        }
    }

    public static Process StartTunnel(TunnelRequest request, params string[] arguments)
    {
        // Adds --no-tls-verify only when certificate errors on the origin are allowed; extra
        // arguments go last.
        string[] tls = request.AllowInvalidOriginCertificate ? ["--no-tls-verify"] : [];
        return Start(["tunnel", "--no-autoupdate", "--url", request.OriginUrl, .. tls, .. arguments]);
    }

    public static async Task<string> WaitForOutputAsync(Process process, string pattern, CancellationToken cancellationToken = default)
    {
        var found = new TaskCompletionSource<string>();
        DataReceivedEventHandler onLine = (_, line) =>
        {
            // A null line means a stream has closed, which fails the wait unless a match has
            // already arrived.
            if (line.Data is null)
            {
                found.TrySetException(new InvalidOperationException("cloudflared exited before the tunnel was ready."));
            }
            else if (Regex.Match(line.Data, pattern) is { Success: true } match)
            {
                // Returns the last capture group. Because completion uses TrySet calls, later
                // lines change nothing.
                found.TrySetResult(match.Groups[^1].Value);
            }
        };
        process.OutputDataReceived += onLine;
        process.ErrorDataReceived += onLine;
        // Asynchronous reading can start only once per stream, so each process can be waited on a
        // single time.
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        return await found.Task.WaitAsync(cancellationToken);
    }
}
