/*
 * Holds a link's password limits together with its salt and PBKDF2-SHA256 hash, and checks
 * candidate passwords against them.
 */
namespace GhostlyShare.Core.Models.Tunnel;

public sealed record TunnelPasswordProtection(bool IsEnabled, int MaxAttempts, TimeSpan SessionDuration, byte[] Salt, byte[] Hash)
{
    public static TunnelPasswordProtection Disabled { get; } = new(false, 0, TimeSpan.Zero, [], []);

    /// <summary>
    /// Disabled protection never matches. The fixed-time compare keeps timing independent of where
    /// the hashes differ.
    /// </summary>
    public bool Matches(string password) => IsEnabled && CryptographicOperations.FixedTimeEquals(ComputeHash(password, Salt), Hash);

    public static byte[] ComputeHash(string password, byte[] salt) => Rfc2898DeriveBytes.Pbkdf2(password, salt, 100_000, HashAlgorithmName.SHA256, 32);
}
