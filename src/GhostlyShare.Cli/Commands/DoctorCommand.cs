using GhostlyShare.Cli.Infrastructure;
using GhostlyShare.Cli.Parsing;
using GhostlyShare.Core.Services.Tunnel;
using GhostlyShare.Hosting.Interfaces.CustomDomains;

namespace GhostlyShare.Cli.Commands;

public sealed class DoctorCommand(ICustomDomainProvider customDomainProvider, IConsoleOutput output) : IDoctorCommand
{
    public async Task<int> RunAsync(DoctorInvocation invocation, CancellationToken cancellationToken = default)
    {
        var exitCode = 0;
        try
        {
            using var process = CloudflaredProcess.Start("--version");
            output.WriteOutLine($"cloudflared: {await process.StandardOutput.ReadLineAsync(cancellationToken)}");
        }
        catch (InvalidOperationException)
        {
            output.WriteOutLine("cloudflared: not found on PATH.");
            exitCode = 1;
        }

        output.WriteOutLine(await customDomainProvider.HasSavedCredentialAsync(cancellationToken)
            ? "Cloudflare token: saved"
            : "Cloudflare token: not saved (needed for --hostname; run 'ghs cloudflare login')");
        return exitCode;
    }
}
