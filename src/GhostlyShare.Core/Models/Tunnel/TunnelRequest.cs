/*
 * Describes the origin a tunnel exposes and its password protection. The record is unsealed
 * because CustomDomainPublishRequest derives from it.
 */
namespace GhostlyShare.Core.Models.Tunnel;

public record TunnelRequest
{
    public int Port { get; init; }

    public required string OriginUrl { get; init; }

    public bool AllowInvalidOriginCertificate { get; init; }

    public string? Fingerprint { get; init; }

    public required TunnelPasswordProtection PasswordProtection { get; init; }
}
