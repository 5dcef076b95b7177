/*
 * Checks whether a proposed share password is acceptable, with an error message if not.
 */
namespace GhostlyShare.Core.Interfaces.Tunnel;

public interface ITunnelPasswordPolicy
{
    TunnelPasswordValidationResult Validate(string? password);
}
