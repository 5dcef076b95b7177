/*
 * Outcome of a password check; ErrorMessage is null when the password is valid.
 */
namespace GhostlyShare.Core.Models.Tunnel;

public sealed record TunnelPasswordValidationResult(bool IsValid, string? ErrorMessage);
