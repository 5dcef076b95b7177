/*
 * Pairs a publish request with the chosen zone, label and full hostname.
 */
namespace GhostlyShare.Hosting.Models.CustomDomains;

public sealed record CustomDomainPublishSelection(CustomDomainPublishRequest Request, CustomDomainZone Zone, string HostnameLabel, string FullHostname);
