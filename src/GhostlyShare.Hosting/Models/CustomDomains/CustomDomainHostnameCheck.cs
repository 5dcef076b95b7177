/*
 * Result of checking a hostname label, with its full hostname and an optional message.
 */
namespace GhostlyShare.Hosting.Models.CustomDomains;

public sealed record CustomDomainHostnameCheck(CustomDomainHostnameCheckStatus Status, string HostnameLabel, string FullHostname, string? Message);
