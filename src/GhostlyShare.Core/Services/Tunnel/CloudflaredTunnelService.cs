using System.Diagnostics;
using GhostlyShare.Core.Interfaces.Tunnel;
using GhostlyShare.Core.Models.Tunnel;

namespace GhostlyShare.Core.Services.Tunnel;

public sealed class CloudflaredTunnelService : ITunnelService
{
    private readonly List<Process> _processes = [];

    public async Task<TunnelResult> StartAsync(TunnelRequest request)
    {
        var process = CloudflaredProcess.StartTunnel(request);
        _processes.Add(process);
        var publicUrl = await CloudflaredProcess.WaitForOutputAsync(process, @"\|\s+(https?://\S+)\s+\|").ConfigureAwait(false);
        return new TunnelResult(publicUrl);
    }

    public async Task StopAllAsync()
    {
        foreach (var process in _processes)
        {
            await CloudflaredProcess.StopAsync(process).ConfigureAwait(false);
        }

        _processes.Clear();
    }
}
