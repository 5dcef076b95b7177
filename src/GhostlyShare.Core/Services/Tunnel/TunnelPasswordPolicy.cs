/*
 * Accepts a password only when it is at least 8 characters long; null and empty get their own
 * message.
 */
namespace GhostlyShare.Core.Services.Tunnel;

public sealed class TunnelPasswordPolicy : ITunnelPasswordPolicy
{
    public TunnelPasswordValidationResult Validate(string? password)
    {
        // Length counts UTF-16 code units, so "abcdefg" fails and "abcdefgh" passes.
        var error = string.IsNullOrEmpty(password) ? "Password must not be empty."
            : password.Length < 8 ? "Password must be at least 8 characters long."
            : null;
        return new TunnelPasswordValidationResult(error is null, error);
    }
}
