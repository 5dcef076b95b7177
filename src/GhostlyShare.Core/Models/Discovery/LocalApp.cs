/*
 * Describes one discovered local HTTP app: port, origin URL, display name and fingerprint.
 */
namespace GhostlyShare.Core.Models.Discovery;

public sealed record LocalApp(int Port, string Url, string Name, string? Fingerprint);
