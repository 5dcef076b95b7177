/*
 * Polls a public URL in the background. It reports the URL unavailable once, after three failures
 * in a row, but only if the URL has answered healthily at least once.
 */
namespace GhostlyShare.Hosting.Services.Sharing;

public sealed class PublicLinkHealthMonitor(TimeSpan? interval = null) : IPublicLinkHealthMonitor
{
    private readonly HttpClient _httpClient = new();
    private readonly CancellationTokenSource _stopping = new();

    /// <summary>
    /// Runs as a fire-and-forget task that ends when Stop cancels it.
    /// </summary>
    public void Start(PublicLinkHealthMonitorRequest request) => _ = MonitorAsync(request, _stopping.Token);

    public void Stop() => _stopping.Cancel();

    public void Dispose() => Stop();

    private async Task MonitorAsync(PublicLinkHealthMonitorRequest request, CancellationToken cancellationToken)
    {
        var answeredHealthy = false;
        var failures = 0;
        // Before the first healthy answer, failures never end the loop.
        while (!answeredHealthy || failures < 3)
        {
            string? failure;
            try
            {
                using var response = await _httpClient.GetAsync(request.PublicUrl, cancellationToken);
                // Any status below 500 counts as healthy, including 404.
                failure = (int)response.StatusCode < 500 ? null : $"HTTP {(int)response.StatusCode}";
            }
            catch (Exception exception) when (!cancellationToken.IsCancellationRequested)
            {
                // Exceptions raised after Stop are not caught, so they end the loop.
                failure = exception.Message;
            }

            answeredHealthy |= failure is null;
            failures = failure is null ? 0 : failures + 1;
            // For example, the sequence OK, 500, timeout, 502 reports "HTTP 502"; the loop then
            // exits after one more wait.
            if (answeredHealthy && failures == 3)
            {
                request.PublicLinkUnavailable(request.PublicUrl, failure!);
            }

            // Waits ten seconds between polls unless an interval was given.
            await Task.Delay(interval ?? TimeSpan.FromSeconds(10), cancellationToken);
        }
    }
}
