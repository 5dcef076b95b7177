namespace GhostlyShare.Hosting.Services.Sharing;

public sealed class PublicLinkExpirationLease : IPublicLinkExpirationLease
{
    /// <summary>
    /// Cancelled only by Dispose; it stops both the delay and the callback's token.
    /// </summary>
    private readonly CancellationTokenSource _cancellation = new();

    public PublicLinkExpirationLease(TimeSpan duration, Func<CancellationToken, Task> onExpired)
    {
        ExpiresAtUtc = DateTimeOffset.UtcNow + duration;
        // The field initializer has already created _cancellation, which ExpireAsync uses before
        // the constructor returns.
        Expired = ExpireAsync(duration, onExpired);
    }

    public DateTimeOffset ExpiresAtUtc { get; }

    public Task Expired { get; }

    /// <summary>
    /// Disposing before the delay ends means the callback never runs and Expired ends cancelled.
    /// </summary>
    public void Dispose() => _cancellation.Cancel();

    private async Task ExpireAsync(TimeSpan duration, Func<CancellationToken, Task> onExpired)
    {
        await Task.Delay(duration, _cancellation.Token);
        await onExpired(_cancellation.Token);
    }
}
