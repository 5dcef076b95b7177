/*
 * Reports whether cloudflared can be started and whether a Cloudflare token is saved. Only the
 * cloudflared check decides the exit code.
 */
using GhostlyShare.Cli.Parsing;
using GhostlyShare.Hosting.Interfaces.CustomDomains;

namespace GhostlyShare.Cli.Commands;

public sealed class DoctorCommand(ICustomDomainProvider customDomainProvider, IConsoleOutput output) : IDoctorCommand
{
    public async Task<int> RunAsync(DoctorInvocation invocation, CancellationToken cancellationToken = default)
    {
        string? version = null;
        try
        {
            // Reads the first line cloudflared prints for --version. CloudflaredProcess.Start
            // throws InvalidOperationException when the executable is not on PATH.
            version = await CloudflaredProcess.Start("--version").StandardOutput.ReadLineAsync(cancellationToken);
        }
        catch (InvalidOperationException)
        {
        }

        output.WriteOutLine($"cloudflared: {version ?? "not found on PATH."}");
        output.WriteOutLine(await customDomainProvider.HasSavedCredentialAsync(cancellationToken)
            ? "Cloudflare token: saved"
            : "Cloudflare token: not saved (needed for --hostname; run 'ghs cloudflare login')");
        // Empty output from cloudflared also leaves version null, so it counts as not found.
        return version is null ? 1 : 0;
    }
}
