/*
 * Arranges a callback after a duration; a null duration gives no lease.
 */
namespace GhostlyShare.Hosting.Interfaces.Sharing;

public interface IPublicLinkExpirationScheduler
{
    IPublicLinkExpirationLease? Schedule(TimeSpan? duration, Func<CancellationToken, Task> onExpired);
}
