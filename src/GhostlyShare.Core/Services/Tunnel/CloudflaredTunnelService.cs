/*
 * Runs one cloudflared process per tunnel, remembers all of them, and kills them together.
 */
namespace GhostlyShare.Core.Services.Tunnel;

public sealed class CloudflaredTunnelService : ITunnelService
{
    private readonly List<Process> _processes = [];

    public async Task<TunnelResult> StartAsync(TunnelRequest request)
    {
        var process = CloudflaredProcess.StartTunnel(request);
        _processes.Add(process);
        // The pattern picks the URL out of a line boxed by '|' characters. The process is recorded
        // first, so StopAllAsync can kill it while this wait is still pending.
        return new TunnelResult(await CloudflaredProcess.WaitForOutputAsync(process, @"\|\s+(https?://\S+)\s+\|"));
    }

    public Task StopAllAsync()
    {
        _processes.ForEach(process => process.Kill(true));
        _processes.Clear();
        return Task.CompletedTask;
    }
}
