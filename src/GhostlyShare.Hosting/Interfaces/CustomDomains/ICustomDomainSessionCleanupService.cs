/*
 * Cleans up all custom domain sessions in one call.
 */
namespace GhostlyShare.Hosting.Interfaces.CustomDomains;

public interface ICustomDomainSessionCleanupService
{
    Task CleanupAllAsync(CancellationToken cancellationToken);
}
