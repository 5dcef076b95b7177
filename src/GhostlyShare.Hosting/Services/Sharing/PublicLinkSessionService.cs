/*
 * Puts a password gate in front of the origin when protection is enabled, then starts the tunnel
 * to whichever origin results. Gates are kept by port until deactivated.
 */
namespace GhostlyShare.Hosting.Services.Sharing;

public sealed class PublicLinkSessionService(ITunnelService tunnelService) : IPublicLinkSessionService
{
    private readonly Dictionary<int, WebApplication> _gates = [];

    public async Task<TunnelResult> StartAsync(TunnelRequest request)
    {
        if (request.PasswordProtection.IsEnabled)
        {
            var gate = _gates[request.Port] = await PasswordGate.StartAsync(request);
            // The tunnel now points at the gate's loopback URL instead of the app.
            request = request with { OriginUrl = gate.Urls.First() };
        }

        return await tunnelService.StartAsync(request);
    }

    public async Task DeactivateAsync(int port)
    {
        // Disposes only the gate. Ports without a gate are ignored, and no tunnel is stopped here.
        if (_gates.Remove(port, out var gate))
        {
            await gate.DisposeAsync();
        }
    }
}
