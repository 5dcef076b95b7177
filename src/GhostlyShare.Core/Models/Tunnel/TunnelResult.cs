/*
 * Public URL returned once a tunnel is started or a custom domain is published.
 */
namespace GhostlyShare.Core.Models.Tunnel;

public sealed record TunnelResult(string PublicUrl);
