using System.Security.Cryptography;
using System.Text;

namespace GhostlyShare.Core.Models.Discovery;

public static class LocalAppIdentity
{
    public static string GetStableKey(LocalApp app)
    {
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes($"{app.Url}|{app.Fingerprint}"));
        return Convert.ToHexStringLower(hash)[..12];
    }
}
