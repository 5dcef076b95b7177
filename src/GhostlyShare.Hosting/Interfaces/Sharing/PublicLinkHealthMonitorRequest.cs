/*
 * Carries a monitor's inputs: the public URL, a password-protection flag and a two-string
 * unavailability callback.
 */
namespace GhostlyShare.Hosting.Interfaces.Sharing;

public sealed class PublicLinkHealthMonitorRequest
{
    public required string PublicUrl { get; init; }

    public bool IsPasswordProtected { get; init; }

    public required Action<string, string> PublicLinkUnavailable { get; init; }
}
