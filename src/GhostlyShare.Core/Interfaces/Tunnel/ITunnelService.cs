/*
 * Starts a public tunnel for a request and stops every tunnel it started.
 */
namespace GhostlyShare.Core.Interfaces.Tunnel;

public interface ITunnelService
{
    Task<TunnelResult> StartAsync(TunnelRequest request);

    Task StopAllAsync();
}
