/*
 * Declares a disposable lease with a UTC expiry time and an Expired task.
 */
namespace GhostlyShare.Hosting.Interfaces.Sharing;

public interface IPublicLinkExpirationLease : IDisposable
{
    DateTimeOffset ExpiresAtUtc { get; }

    Task Expired { get; }
}
