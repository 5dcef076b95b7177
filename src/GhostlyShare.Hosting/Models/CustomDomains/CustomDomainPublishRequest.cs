/*
 * Extends a tunnel request with the app's stable key and display name for publishing.
 */
namespace GhostlyShare.Hosting.Models.CustomDomains;

public sealed record CustomDomainPublishRequest : TunnelRequest
{
    public required string StableKey { get; init; }

    public required string AppName { get; init; }
}
