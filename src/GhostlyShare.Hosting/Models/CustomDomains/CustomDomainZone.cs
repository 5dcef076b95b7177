/*
 * A Cloudflare DNS zone with its identifier, name and account.
 */
namespace GhostlyShare.Hosting.Models.CustomDomains;

public sealed record CustomDomainZone(string Id, string Name, string AccountId);
