/*
 * Handles the cloudflare subcommands by calling the custom domain provider. Login saves a token
 * typed without echo, status checks that a token is saved and lists its zones, logout deletes the
 * token, and any other value prints usage. Every exception, from the provider or from the
 * missing-token check, is written to standard error and gives exit code 1.
 */
using GhostlyShare.Cli.Parsing;
using GhostlyShare.Hosting.Interfaces.CustomDomains;

namespace GhostlyShare.Cli.Commands;

public sealed class CloudflareCommand(ICustomDomainProvider customDomainProvider, ISecretReader secretReader, IConsoleOutput output)
    : ICloudflareCommand
{
    public async Task<int> RunAsync(CloudflareInvocation invocation, CancellationToken cancellationToken = default)
    {
        try
        {
            // The enum is qualified with its namespace because this class is also named
            // CloudflareCommand.
            if (invocation.Command == Parsing.CloudflareCommand.Login)
            {
                var token = await secretReader.ReadSecretAsync("Cloudflare API token: ", cancellationToken);
                // A null secret becomes an empty string, and surrounding whitespace is trimmed
                // before saving.
                await customDomainProvider.SaveCredentialAsync(token?.Trim() ?? "", cancellationToken);
                output.WriteOutLine("Cloudflare token saved.");
            }
            else if (invocation.Command == Parsing.CloudflareCommand.Status)
            {
                if (!await customDomainProvider.HasSavedCredentialAsync(cancellationToken))
                {
                    // Thrown only to reach the catch below, which prints the message and returns
                    // 1.
                    throw new InvalidOperationException("No Cloudflare token is saved.");
                }

                output.WriteOutLine("Cloudflare token: saved");
                foreach (var zone in await customDomainProvider.GetZonesAsync(cancellationToken))
                {
                    output.WriteOutLine($"Zone: {zone.Name}");
                }
            }
            else if (invocation.Command == Parsing.CloudflareCommand.Logout)
            {
                await customDomainProvider.DeleteCredentialAsync(cancellationToken);
                output.WriteOutLine("Cloudflare token removed.");
            }
            else
            {
                output.WriteOutLine("Usage: ghs cloudflare login|status|logout");
            }

            return 0;
        }
        catch (Exception exception)
        {
            output.WriteErrorLine(exception.Message);
            return 1;
        }
    }
}
