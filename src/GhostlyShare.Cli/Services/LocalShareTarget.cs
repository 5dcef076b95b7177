/*
 * Holds a resolved share target. ToLocalApp keeps the port, origin, name and fingerprint and drops
 * the certificate flag.
 */
namespace GhostlyShare.Cli.Services;

public sealed record LocalShareTarget(int Port, string OriginUrl, bool AllowInvalidOriginCertificate, string? Fingerprint, string AppName)
{
    public LocalApp ToLocalApp() => new LocalApp(Port, OriginUrl, AppName, Fingerprint);
}
