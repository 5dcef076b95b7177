using GhostlyShare.Hosting.Interfaces.Sharing;

namespace GhostlyShare.Hosting.Services.Sharing;

public sealed class PublicLinkExpirationScheduler : IPublicLinkExpirationScheduler
{
    public IPublicLinkExpirationLease? Schedule(TimeSpan? duration, Func<CancellationToken, Task> onExpired)
    {
        return duration is null ? null : new PublicLinkExpirationLease(duration.Value, onExpired);
    }
}
