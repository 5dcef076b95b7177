/*
 * Starts a public link for a request and deactivates it again by port.
 */
namespace GhostlyShare.Hosting.Interfaces.Sharing;

public interface IPublicLinkSessionService
{
    Task<TunnelResult> StartAsync(TunnelRequest request);

    Task DeactivateAsync(int port);
}
