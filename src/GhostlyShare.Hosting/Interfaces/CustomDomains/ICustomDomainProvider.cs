/*
 * Manages a saved Cloudflare credential and lists the zones it can reach. It checks a hostname
 * label within a zone and publishes a tunnel under the chosen hostname.
 */
using GhostlyShare.Hosting.Models.CustomDomains;

namespace GhostlyShare.Hosting.Interfaces.CustomDomains;

public interface ICustomDomainProvider
{
    Task<bool> HasSavedCredentialAsync(CancellationToken cancellationToken);

    Task SaveCredentialAsync(string token, CancellationToken cancellationToken);

    Task DeleteCredentialAsync(CancellationToken cancellationToken);

    Task<IReadOnlyList<CustomDomainZone>> GetZonesAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Reports a status together with the full hostname built from the label.
    /// </summary>
    Task<CustomDomainHostnameCheck> CheckHostnameAsync(CustomDomainZone zone, string hostnameLabel, CancellationToken cancellationToken);

    Task<TunnelResult> PublishAsync(CustomDomainPublishSelection selection, CancellationToken cancellationToken);
}
