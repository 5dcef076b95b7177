/*
 * Declares a disposable monitor that is started with a request and stopped explicitly.
 */
namespace GhostlyShare.Hosting.Interfaces.Sharing;

public interface IPublicLinkHealthMonitor : IDisposable
{
    void Start(PublicLinkHealthMonitorRequest request);

    void Stop();
}
