using System.Security.Cryptography;
using GhostlyShare.Core.Interfaces.Tunnel;
using GhostlyShare.Core.Models.Tunnel;

namespace GhostlyShare.Core.Services.Tunnel;

public sealed class TunnelPasswordProtectionService : ITunnelPasswordProtectionService
{
    public TunnelPasswordProtection Create(string password, int maxAttempts, TimeSpan sessionDuration)
    {
        var salt = RandomNumberGenerator.GetBytes(16);
        return new TunnelPasswordProtection
        {
            IsEnabled = true,
            MaxAttempts = maxAttempts,
            SessionDuration = sessionDuration,
            Salt = salt,
            Hash = TunnelPasswordProtection.ComputeHash(password, salt)
        };
    }
}
