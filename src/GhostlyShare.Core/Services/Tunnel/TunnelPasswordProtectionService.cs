/*
 * Creates enabled password protection with a fresh 16-byte random salt on each call, so equal
 * passwords get different hashes.
 */
namespace GhostlyShare.Core.Services.Tunnel;

public sealed class TunnelPasswordProtectionService : ITunnelPasswordProtectionService
{
    public TunnelPasswordProtection Create(string password, int maxAttempts, TimeSpan sessionDuration)
    {
        var salt = RandomNumberGenerator.GetBytes(16);
        return new TunnelPasswordProtection(true, maxAttempts, sessionDuration, salt, TunnelPasswordProtection.ComputeHash(password, salt));
    }
}
