/*
 * Builds the salted hash and limits that guard a shared link.
 */
namespace GhostlyShare.Core.Interfaces.Tunnel;

public interface ITunnelPasswordProtectionService
{
    TunnelPasswordProtection Create(string password, int maxAttempts, TimeSpan sessionDuration);
}
