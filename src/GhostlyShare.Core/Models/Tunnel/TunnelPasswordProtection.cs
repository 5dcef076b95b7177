using System.Security.Cryptography;

namespace GhostlyShare.Core.Models.Tunnel;

public sealed class TunnelPasswordProtection
{
    public static TunnelPasswordProtection Disabled { get; } = new();

    public bool IsEnabled { get; init; }

    public int MaxAttempts { get; init; }

    public TimeSpan SessionDuration { get; init; }

    public byte[] Salt { get; init; } = [];

    public byte[] Hash { get; init; } = [];

    public bool Matches(string password)
    {
        return IsEnabled && CryptographicOperations.FixedTimeEquals(ComputeHash(password, Salt), Hash);
    }

    public static byte[] ComputeHash(string password, byte[] salt)
    {
        return Rfc2898DeriveBytes.Pbkdf2(password, salt, 100_000, HashAlgorithmName.SHA256, 32);
    }
}
