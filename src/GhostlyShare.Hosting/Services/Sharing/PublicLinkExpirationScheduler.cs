/*
 * Creates an expiry lease for the given duration, or returns null when the duration is null.
 */
namespace GhostlyShare.Hosting.Services.Sharing;

public sealed class PublicLinkExpirationScheduler : IPublicLinkExpirationScheduler
{
    public IPublicLinkExpirationLease? Schedule(TimeSpan? duration, Func<CancellationToken, Task> onExpired) =>
        duration is null ? null : new PublicLinkExpirationLease(duration.Value, onExpired);
}
