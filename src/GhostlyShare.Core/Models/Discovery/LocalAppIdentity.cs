/*
 * Keys an app by the first 12 hex characters of a SHA-256 hash over its URL and fingerprint joined
 * by '|'.
 */
namespace GhostlyShare.Core.Models.Discovery;

public static class LocalAppIdentity
{
    public static string GetStableKey(LocalApp app) =>
        Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes($"{app.Url}|{app.Fingerprint}")))[..12];
}
