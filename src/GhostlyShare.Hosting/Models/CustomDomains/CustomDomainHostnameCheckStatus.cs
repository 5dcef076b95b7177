/*
 * Possible outcomes of checking whether a hostname label can be used.
 */
namespace GhostlyShare.Hosting.Models.CustomDomains;

public enum CustomDomainHostnameCheckStatus
{
    Available,
    AlreadyExists,
    Taken
}
