/*
 * Runs one share session from start to finish. It resolves the local target and builds optional
 * password protection from an environment variable or a double prompt. It then starts either a
 * random-URL tunnel or a custom-domain publish, and waits until the user stops, the expiration
 * lease fires, or the health monitor reports the link unreachable. RunAsync drives the sequence:
 * the Start helpers return the public URL, WaitForStopOrExpirationAsync decides why sharing ended,
 * and StopShareBestEffortAsync tears down afterwards. The local flags shareStarted and
 * publicLinkReady decide whether cleanup runs and whether stop messages are printed. Each Write
 * helper picks JSON lines, URL-only mode (URL on stdout, status on stderr), or human text.
 */
using GhostlyShare.Cli.Parsing;
using GhostlyShare.Cli.Exceptions;
using GhostlyShare.Cli.Infrastructure;
using GhostlyShare.Cli.Services;
using GhostlyShare.Core.Models.Discovery;
using GhostlyShare.Core.Models.Tunnel;
using GhostlyShare.Core.Interfaces.Tunnel;
using GhostlyShare.Hosting.Interfaces.Sharing;
using GhostlyShare.Hosting.Models.CustomDomains;
using GhostlyShare.Hosting.Interfaces.CustomDomains;

namespace GhostlyShare.Cli.Commands;

/// <summary>
/// Runs the interactive share command: start the tunnel, print the result, and wait for Ctrl+C.
/// </summary>
public sealed class ShareCommand : IShareCommand
{
    private readonly ILocalShareTargetResolver _targetResolver;
    private readonly IPublicLinkSessionService _publicLinkSessionService;
    /// <summary>
    /// In this class it is only used during cleanup, where StopAllAsync follows the public-link
    /// deactivation in random-URL mode.
    /// </summary>
    private readonly ITunnelService _randomTunnelService;
    private readonly ICustomDomainProvider _customDomainProvider;
    private readonly ICustomDomainSessionCleanupService _customDomainCleanupService;
    private readonly ITunnelPasswordProtectionService _passwordProtectionService;
    private readonly ITunnelPasswordPolicy _passwordPolicy;
    private readonly ISecretReader _secretReader;
    private readonly IEnvironmentReader _environmentReader;
    private readonly IShareLifetime _shareLifetime;
    private readonly IPublicLinkExpirationScheduler _expirationScheduler;
    /// <summary>
    /// A factory rather than an instance, so each run gets its own monitor, which RunAsync stops
    /// and disposes in its finally block.
    /// </summary>
    private readonly Func<IPublicLinkHealthMonitor> _publicLinkHealthMonitorFactory;
    private readonly IJsonLineWriter _jsonLineWriter;
    private readonly IConsoleOutput _output;

    /// <summary>
    /// Initializes a share command with its required runtime services.
    /// </summary>
    /// <param name="targetResolver">Resolves and verifies the local share target.</param>
    /// <param name="publicLinkSessionService">Starts the URL-mode public link.</param>
    /// <param name="randomTunnelService">Stops random tunnels during share cleanup.</param>
    /// <param name="customDomainProvider">Publishes requests through saved custom domains.</param>
    /// <param name="customDomainCleanupService">Removes custom-domain state during share cleanup.</param>
    /// <param name="passwordProtectionService">Creates password protection from a per-run secret.</param>
    /// <param name="passwordPolicy">Validates share passwords before sessions are created.</param>
    /// <param name="secretReader">Reads password prompts without terminal echo.</param>
    /// <param name="environmentReader">Reads process environment values for password automation.</param>
    /// <param name="shareLifetime">Supplies the process lifetime used to stop work gracefully.</param>
    /// <param name="expirationScheduler">Schedules timed public-link expiration.</param>
    /// <param name="publicLinkHealthMonitorFactory">Creates monitors that verify the public URL after ready.</param>
    /// <param name="jsonLineWriter">Serializes share lifecycle events when JSON output is requested.</param>
    /// <param name="output">Writes human and diagnostic share messages.</param>
    public ShareCommand(
        ILocalShareTargetResolver targetResolver,
        IPublicLinkSessionService publicLinkSessionService,
        ITunnelService randomTunnelService,
        ICustomDomainProvider customDomainProvider,
        ICustomDomainSessionCleanupService customDomainCleanupService,
        ITunnelPasswordProtectionService passwordProtectionService,
        ITunnelPasswordPolicy passwordPolicy,
        ISecretReader secretReader,
        IEnvironmentReader environmentReader,
        IShareLifetime shareLifetime,
        IPublicLinkExpirationScheduler expirationScheduler,
        Func<IPublicLinkHealthMonitor> publicLinkHealthMonitorFactory,
        IJsonLineWriter jsonLineWriter,
        IConsoleOutput output)
    {
        this._targetResolver = targetResolver;
        this._publicLinkSessionService = publicLinkSessionService;
        this._randomTunnelService = randomTunnelService;
        this._customDomainProvider = customDomainProvider;
        this._customDomainCleanupService = customDomainCleanupService;
        this._passwordProtectionService = passwordProtectionService;
        this._passwordPolicy = passwordPolicy;
        this._secretReader = secretReader;
        this._environmentReader = environmentReader;
        this._shareLifetime = shareLifetime;
        this._expirationScheduler = expirationScheduler;
        this._publicLinkHealthMonitorFactory = publicLinkHealthMonitorFactory;
        this._jsonLineWriter = jsonLineWriter;
        this._output = output;
    }

    /// <summary>
    /// Creates the requested public link and stops it on Ctrl+C.
    /// </summary>
    public async Task<int> RunAsync(ShareInvocation invocation, CancellationToken cancellationToken = default)
    {
        // Both flags define what stdout carries, so the combination is rejected with exit code 1
        // before anything is resolved or started, and no cleanup is needed.
        if (invocation.Json && invocation.UrlOnly)
        {
            this._output.WriteErrorLine("--json and --url-only cannot be combined.");
            return 1;
        }

        // These locals live outside the try because the finally block uses them to decide what to
        // tear down.
        LocalShareTarget? target = null;
        IPublicLinkHealthMonitor? healthMonitor = null;
        var publicLinkReady = false;
        // Mode is chosen by a whitespace check, so a hostname of "  " runs random-URL mode, while
        // "..." enters custom-domain mode and fails later when normalized to empty.
        var customDomain = !string.IsNullOrWhiteSpace(invocation.CustomHostname);
        var shareStarted = false;
        // Starts at failure, so only the explicit success and cancellation paths report 0.
        var exitCode = 1;

        try
        {
            target = await this._targetResolver.ResolveAsync(invocation.Target, cancellationToken).ConfigureAwait(false);
            // The password is resolved before the starting event is written and before any tunnel
            // exists, so a missing variable, policy failure or mismatch ends the run with no
            // cleanup, because neither flag is set yet.
            var passwordProtection = await this.ResolvePasswordProtectionAsync(invocation, cancellationToken).ConfigureAwait(false);
            this.WriteStarting(invocation, target);

            // Set before the custom-domain attempt so that if publishing throws part-way, finally
            // still calls the custom-domain cleanup. Random-URL mode leaves it false, so a random
            // start that throws triggers no cleanup.
            shareStarted = customDomain;

            var publicUrl = customDomain
                ? await this.StartCustomDomainAsync(invocation, target, passwordProtection, cancellationToken).ConfigureAwait(false)
                : await this.StartRandomUrlAsync(target, passwordProtection).ConfigureAwait(false);

            // The callback does nothing; expiry is observed through the lease's Expired task in
            // WaitForStopOrExpirationAsync. The lease may be null, which the null-conditional uses
            // below allow for.
            var expirationLease = this._expirationScheduler.Schedule(
                invocation.ExpirationPolicy,
                _ => Task.CompletedTask);

            // The inner finally disposes the lease even when waiting throws, before the outer
            // cleanup runs.
            try
            {
                // RunContinuationsAsynchronously keeps the monitor's callback from running this
                // method's continuation inline on its own thread. TrySetResult makes repeated
                // unavailability reports harmless.
                var publicLinkUnavailable = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
                healthMonitor = this._publicLinkHealthMonitorFactory();
                healthMonitor.Start(new PublicLinkHealthMonitorRequest
                {
                    PublicUrl = publicUrl,
                    IsPasswordProtected = passwordProtection.IsEnabled,
                    PublicLinkUnavailable = (_, _) => publicLinkUnavailable.TrySetResult()
                });

                // From here on the finally block announces stopping and stopped, and cleanup runs
                // in both modes.
                publicLinkReady = true;
                this.WriteReady(invocation, target, publicUrl, expirationLease?.ExpiresAtUtc);
                // User and Expired both fall through to exit code 0 with no extra message. Only an
                // unreachable link writes its own notice before teardown.
                var stopReason = await this.WaitForStopOrExpirationAsync(expirationLease, publicLinkUnavailable.Task, cancellationToken).ConfigureAwait(false);
                if (stopReason == ShareStopReason.PublicLinkUnavailable)
                {
                    this.WritePublicLinkUnavailable(invocation);
                }
            }
            finally
            {
                expirationLease?.Dispose();
            }

            // Reached for every stop reason, including an unreachable link, so that case still
            // exits 0.
            exitCode = 0;
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            exitCode = 0;
        }
        catch (Exception exception)
        {
            // GetFriendlyError returns the exception message unchanged, so messages thrown in this
            // class reach the user as written.
            this._output.WriteErrorLine(GetFriendlyError(exception));
            exitCode = 1;
        }
        finally
        {
            // The monitor is stopped and disposed before the tunnel is torn down. It is null when
            // the run failed before it was created.
            healthMonitor?.Stop();
            healthMonitor?.Dispose();

            // Cleanup needs a resolved target and either an announced link or a custom-domain
            // attempt. A failure during target resolution or password entry therefore skips it.
            if (target is not null && (publicLinkReady || shareStarted))
            {
                // publicLinkReady is passed on so the stopping and stopped messages appear only
                // after ready was announced.
                await this.StopShareBestEffortAsync(invocation, target.Port, customDomain, publicLinkReady).ConfigureAwait(false);
            }
        }

        return exitCode;
    }

    /// <summary>
    /// The environment variable takes precedence over the prompt. When neither is requested,
    /// protection is Disabled. Attempts and the session length in minutes come straight from the
    /// invocation.
    /// </summary>
    private async Task<TunnelPasswordProtection> ResolvePasswordProtectionAsync(ShareInvocation invocation, CancellationToken cancellationToken)
    {
        if (!string.IsNullOrWhiteSpace(invocation.PasswordEnvironmentVariable))
        {
            var environmentPassword = this._environmentReader.GetEnvironmentVariable(invocation.PasswordEnvironmentVariable);
            // Only a null value counts as missing. A variable set to an empty string goes on to
            // the password policy.
            if (environmentPassword is null)
            {
                throw new InvalidOperationException($"Environment variable '{invocation.PasswordEnvironmentVariable}' is missing.");
            }

            // The environment path is validated but has no confirmation step, since there is no
            // typing to mistype.
            EnsureValidPassword(environmentPassword);
            return this._passwordProtectionService.Create(
                environmentPassword,
                invocation.PasswordAttempts,
                TimeSpan.FromMinutes(invocation.PasswordSessionMinutes));
        }

        if (!invocation.PasswordPrompt)
        {
            return TunnelPasswordProtection.Disabled;
        }

        var password = await this._secretReader.ReadSecretAsync("Password: ", cancellationToken).ConfigureAwait(false);
        // The first entry is validated before asking for confirmation, so an invalid password
        // fails without a second prompt.
        EnsureValidPassword(password);

        var confirmation = await this._secretReader.ReadSecretAsync("Confirm password: ", cancellationToken).ConfigureAwait(false);
        // Ordinal comparison requires an exact character-for-character match, including case and
        // whitespace.
        if (!string.Equals(password, confirmation, StringComparison.Ordinal))
        {
            throw new InvalidOperationException("Password confirmation does not match.");
        }

        return this._passwordProtectionService.Create(
            password,
            invocation.PasswordAttempts,
            TimeSpan.FromMinutes(invocation.PasswordSessionMinutes));
    }

    /// <summary>
    /// Turns a policy rejection into an InvalidOperationException whose message RunAsync prints as
    /// the error line.
    /// </summary>
    private void EnsureValidPassword(string password)
    {
        var result = this._passwordPolicy.Validate(password);
        if (!result.IsValid)
        {
            throw new InvalidOperationException(result.ErrorMessage);
        }
    }

    /// <summary>
    /// Builds the tunnel request from the resolved target and returns the URL the session service
    /// reports.
    /// </summary>
    private async Task<string> StartRandomUrlAsync(LocalShareTarget target, TunnelPasswordProtection passwordProtection)
    {
        var result = await this._publicLinkSessionService.StartAsync(new TunnelRequest
        {
            Port = target.Port,
            OriginUrl = target.OriginUrl,
            AllowInvalidOriginCertificate = target.AllowInvalidOriginCertificate,
            Fingerprint = target.Fingerprint,
            PasswordProtection = passwordProtection
        }).ConfigureAwait(false);

        // A blank URL is treated as a failed start. The exception reaches RunAsync's general catch
        // and the exit code is 1.
        if (string.IsNullOrWhiteSpace(result.PublicUrl))
        {
            throw new InvalidOperationException("The tunnel did not return a public URL.");
        }

        return result.PublicUrl;
    }

    private async Task<string> StartCustomDomainAsync(
        ShareInvocation invocation,
        LocalShareTarget target,
        TunnelPasswordProtection passwordProtection,
        CancellationToken cancellationToken)
    {
        // The saved credential is checked before any zone lookup, so a missing token gives the
        // login hint instead of a provider error.
        if (!await this._customDomainProvider.HasSavedCredentialAsync(cancellationToken).ConfigureAwait(false))
        {
            throw new InvalidOperationException("No Cloudflare token is saved. Run 'ghs cloudflare login' first.");
        }

        // The hostname is non-blank here because RunAsync only enters custom-domain mode when it
        // is, which the null-forgiving operator relies on.
        var selection = await this.ResolveCustomDomainSelectionAsync(
            invocation.CustomHostname!,
            target,
            passwordProtection,
            cancellationToken).ConfigureAwait(false);
        // Written after the selection is resolved, so the event carries the provider-reported full
        // hostname rather than the raw input.
        this.WriteDnsCreating(invocation, selection.FullHostname);

        var result = await this._customDomainProvider.PublishAsync(selection, cancellationToken: cancellationToken).ConfigureAwait(false);
        // The ready event is written before the URL check, so a blank URL can follow a dns_ready
        // event.
        this.WriteDnsReady(invocation, selection.FullHostname);
        if (string.IsNullOrWhiteSpace(result.PublicUrl))
        {
            throw new InvalidOperationException("The custom domain tunnel did not return a public URL.");
        }

        return result.PublicUrl;
    }

    private async Task<CustomDomainPublishSelection> ResolveCustomDomainSelectionAsync(
        string hostname,
        LocalShareTarget target,
        TunnelPasswordProtection passwordProtection,
        CancellationToken cancellationToken)
    {
        // For example, " App.Example.COM. " becomes "app.example.com": whitespace is trimmed
        // first, then dots at either end, then the text is lowercased.
        var normalizedHostname = NormalizeHostname(hostname);
        if (string.IsNullOrWhiteSpace(normalizedHostname))
        {
            throw new InvalidOperationException("Custom hostname must not be empty.");
        }

        var zones = await this._customDomainProvider.GetZonesAsync(cancellationToken).ConfigureAwait(false);
        // An empty zone list gets its own message, separate from the case where zones exist but
        // none match.
        if (zones.Count == 0)
        {
            throw new InvalidOperationException("No Cloudflare zones are available for the saved token.");
        }

        // The longest matching zone wins. For "a.dev.example.com" with zones "example.com" and
        // "dev.example.com", the match is "dev.example.com".
        var zone = zones
            .Where(candidate => HostnameMatchesZone(normalizedHostname, candidate.Name))
            .OrderByDescending(candidate => candidate.Name.Length)
            .FirstOrDefault();
        if (zone is null)
        {
            throw new InvalidOperationException($"No Cloudflare zone matches '{normalizedHostname}'.");
        }

        // The label is the part before the zone. "a.dev.example.com" in "dev.example.com" gives
        // "a", and a hostname equal to the zone gives an empty label.
        var hostnameLabel = GetHostnameLabel(normalizedHostname, zone.Name);
        var check = await this._customDomainProvider.CheckHostnameAsync(zone, hostnameLabel, cancellationToken).ConfigureAwait(false);
        // Both a free name and an existing record are accepted. Any other status throws with the
        // provider's message, or a default if it has none.
        if (check.Status is not CustomDomainHostnameCheckStatus.Available and not CustomDomainHostnameCheckStatus.AlreadyExists)
        {
            throw new InvalidOperationException(check.Message ?? $"Hostname '{normalizedHostname}' is not available.");
        }

        // The label and full hostname come from the provider's check result, not from the locally
        // computed values.
        return new CustomDomainPublishSelection(
            CreateCustomDomainRequest(target, passwordProtection),
            zone,
            check.HostnameLabel,
            check.FullHostname);
    }

    /// <summary>
    /// Copies the target's origin settings and password protection into the publish request. The
    /// stable key is derived from the target's local-app form.
    /// </summary>
    private static CustomDomainPublishRequest CreateCustomDomainRequest(
        LocalShareTarget target,
        TunnelPasswordProtection passwordProtection)
    {
        var localApp = target.ToLocalApp();
        return new CustomDomainPublishRequest
        {
            StableKey = LocalAppIdentity.GetStableKey(localApp),
            AppName = target.AppName,
            Port = target.Port,
            OriginUrl = target.OriginUrl,
            AllowInvalidOriginCertificate = target.AllowInvalidOriginCertificate,
            Fingerprint = target.Fingerprint,
            PasswordProtection = passwordProtection
        };
    }

    /// <summary>
    /// Cleanup failures are reported and swallowed, so they never change the exit code already
    /// chosen by RunAsync.
    /// </summary>
    private async Task StopShareBestEffortAsync(ShareInvocation invocation, int port, bool customDomain, bool ready)
    {
        if (ready)
        {
            this.WriteStopping(invocation);
        }

        try
        {
            if (customDomain)
            {
                // CancellationToken.None lets cleanup run even after Ctrl+C has canceled the run's
                // token. No hostname is passed to the cleanup call.
                await this._customDomainCleanupService.CleanupAllAsync(CancellationToken.None).ConfigureAwait(false);
                if (ready && !string.IsNullOrWhiteSpace(invocation.CustomHostname))
                {
                    // The deleted-hostname event uses the normalized user input, not the
                    // provider's full hostname that dns_creating reported.
                    this.WriteDnsDeleted(invocation, NormalizeHostname(invocation.CustomHostname));
                }
            }
            else
            {
                // The public-link session for the port is deactivated before all random tunnels
                // are stopped.
                await this._publicLinkSessionService.DeactivateAsync(port).ConfigureAwait(false);
                await this._randomTunnelService.StopAllAsync().ConfigureAwait(false);
            }
        }
        catch (Exception exception)
        {
            this._output.WriteErrorLine($"Cleanup failed: {exception.Message}");
        }

        // The stopped message is written even when cleanup failed, after the failure line.
        if (ready)
        {
            this.WriteStopped(invocation, port);
        }
    }

    /// <summary>
    /// Human mode prints nothing at start. URL-only mode sends its notice to stderr so stdout
    /// carries only the URL.
    /// </summary>
    private void WriteStarting(ShareInvocation invocation, LocalShareTarget target)
    {
        if (invocation.Json)
        {
            this._jsonLineWriter.Write(new
            {
                @event = "starting",
                port = target.Port
            });
            return;
        }

        if (invocation.UrlOnly)
        {
            this._output.WriteErrorLine("Starting tunnel...");
        }
    }

    /// <summary>
    /// Returns whichever of three things happens first: a lifetime stop, an unreachable link, or
    /// lease expiry. The linked source lets this method cancel the lifetime wait without canceling
    /// the caller's token.
    /// </summary>
    private async Task<ShareStopReason> WaitForStopOrExpirationAsync(
        IPublicLinkExpirationLease? expirationLease,
        Task publicLinkUnavailable,
        CancellationToken cancellationToken)
    {
        using var stopLifetimeCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        var stopTask = this._shareLifetime.WaitForStopAsync(stopLifetimeCts.Token);
        // The list grows to three tasks only when a lease exists, because with no expiration
        // policy there is nothing to wait on.
        var tasks = new List<Task>(2) { stopTask, publicLinkUnavailable };
        if (expirationLease is not null)
        {
            tasks.Add(expirationLease.Expired);
        }

        var completed = await Task.WhenAny(tasks).ConfigureAwait(false);
        if (ReferenceEquals(completed, publicLinkUnavailable))
        {
            // The pending lifetime wait is canceled and then awaited, so its cancellation is
            // observed rather than left unawaited.
            await stopLifetimeCts.CancelAsync().ConfigureAwait(false);
            await ObserveCanceledStopTaskAsync(stopTask, stopLifetimeCts).ConfigureAwait(false);
            return ShareStopReason.PublicLinkUnavailable;
        }

        if (expirationLease is not null && ReferenceEquals(completed, expirationLease.Expired))
        {
            // Awaiting the completed Expired task rethrows it if it faulted or was canceled,
            // instead of treating that as a normal expiry.
            await expirationLease.Expired.ConfigureAwait(false);
            await stopLifetimeCts.CancelAsync().ConfigureAwait(false);
            await ObserveCanceledStopTaskAsync(stopTask, stopLifetimeCts).ConfigureAwait(false);
            return ShareStopReason.Expired;
        }

        // The lifetime wait finished. If it ended because the caller's token was canceled, an
        // OperationCanceledException raised here reaches RunAsync's cancellation catch.
        await stopTask.ConfigureAwait(false);
        return ShareStopReason.User;
    }

    /// <summary>
    /// Swallows only cancellation caused by this method's own source. Any other exception from the
    /// stop task propagates.
    /// </summary>
    private static async Task ObserveCanceledStopTaskAsync(
        Task stopTask,
        CancellationTokenSource stopLifetimeCts)
    {
        try
        {
            await stopTask.ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (stopLifetimeCts.IsCancellationRequested)
        {
        }
    }

    /// <summary>
    /// JSON mode uses two anonymous shapes, so the expiresAtUtc property is left out rather than
    /// written as null when no expiry applies.
    /// </summary>
    private void WriteReady(ShareInvocation invocation, LocalShareTarget target, string publicUrl, DateTimeOffset? expiresAtUtc)
    {
        if (invocation.Json)
        {
            if (expiresAtUtc.HasValue)
            {
                this._jsonLineWriter.Write(new
                {
                    @event = "ready",
                    publicUrl,
                    target = target.OriginUrl,
                    expiresAtUtc = expiresAtUtc.Value
                });
            }
            else
            {
                this._jsonLineWriter.Write(new
                {
                    @event = "ready",
                    publicUrl,
                    target = target.OriginUrl
                });
            }

            return;
        }

        // URL-only mode prints just the URL to stdout, which is why the mode cannot be combined
        // with JSON.
        if (invocation.UrlOnly)
        {
            this._output.WriteOutLine(publicUrl);
            return;
        }

        this._output.WriteOutLine("Ghostly Share");
        this._output.WriteOutLine($"Local:  {target.OriginUrl}");
        this._output.WriteOutLine($"Public: {publicUrl}");
        if (expiresAtUtc.HasValue)
        {
            // Expiry is shown in the machine's local time, to the minute. The JSON event keeps the
            // UTC value.
            var expiresAtLocal = expiresAtUtc.Value.ToLocalTime();
            this._output.WriteOutLine($"Expires: {expiresAtLocal:yyyy-MM-dd HH:mm}");
        }

        this._output.WriteOutLine(string.Empty);
        this._output.WriteOutLine("Press Ctrl+C to stop sharing.");
    }

    /// <summary>
    /// Like the other status helpers, it writes to stderr in URL-only mode and stdout in human
    /// mode.
    /// </summary>
    private void WriteStopping(ShareInvocation invocation)
    {
        if (invocation.Json)
        {
            this._jsonLineWriter.Write(new
            {
                @event = "stopping"
            });
            return;
        }

        if (invocation.UrlOnly)
        {
            this._output.WriteErrorLine("Stopping tunnel...");
        }
        else
        {
            this._output.WriteOutLine("Stopping tunnel...");
        }
    }

    private void WriteStopped(ShareInvocation invocation, int port)
    {
        if (invocation.Json)
        {
            this._jsonLineWriter.Write(new
            {
                @event = "stopped",
                port
            });
            return;
        }

        if (invocation.UrlOnly)
        {
            this._output.WriteErrorLine("Public link stopped.");
        }
        else
        {
            this._output.WriteOutLine("Public link stopped.");
        }
    }

    private void WritePublicLinkUnavailable(ShareInvocation invocation)
    {
        if (invocation.Json)
        {
            this._jsonLineWriter.Write(new
            {
                @event = "public_link_unreachable"
            });
            return;
        }

        if (invocation.UrlOnly)
        {
            this._output.WriteErrorLine("Public link became unreachable.");
        }
        else
        {
            this._output.WriteOutLine("Public link became unreachable.");
        }
    }

    /// <summary>
    /// Outside JSON mode, this message always goes to stderr, in human as well as URL-only mode.
    /// </summary>
    private void WriteDnsCreating(ShareInvocation invocation, string hostname)
    {
        if (invocation.Json)
        {
            this._jsonLineWriter.Write(new
            {
                @event = "dns_creating",
                hostname
            });
            return;
        }

        this._output.WriteErrorLine($"Creating temporary DNS record for {hostname}...");
    }

    /// <summary>
    /// Only JSON mode reports DNS readiness. Both text modes stay silent.
    /// </summary>
    private void WriteDnsReady(ShareInvocation invocation, string hostname)
    {
        if (invocation.Json)
        {
            this._jsonLineWriter.Write(new
            {
                @event = "dns_ready",
                hostname
            });
        }
    }

    /// <summary>
    /// Only JSON mode reports DNS deletion.
    /// </summary>
    private void WriteDnsDeleted(ShareInvocation invocation, string hostname)
    {
        if (invocation.Json)
        {
            this._jsonLineWriter.Write(new { @event = "dns_deleted", hostname });
        }
    }

    private static string NormalizeHostname(string hostname)
    {
        return hostname.Trim().Trim('.').ToLowerInvariant();
    }

    /// <summary>
    /// Requiring a leading dot for suffix matches keeps "badexample.com" from matching the zone
    /// "example.com". Zone names are normalized the same way as the hostname before comparison.
    /// </summary>
    private static bool HostnameMatchesZone(string hostname, string zoneName)
    {
        var normalizedZoneName = NormalizeHostname(zoneName);

        return hostname.Equals(normalizedZoneName, StringComparison.OrdinalIgnoreCase) ||
               hostname.EndsWith($".{normalizedZoneName}", StringComparison.OrdinalIgnoreCase);
    }

    private static string GetHostnameLabel(string hostname, string zoneName)
    {
        var normalizedZoneName = NormalizeHostname(zoneName);
        if (hostname.Equals(normalizedZoneName, StringComparison.OrdinalIgnoreCase))
        {
            return string.Empty;
        }

        // Strips the zone and its separating dot from the end. For "a.example.com" and
        // "example.com", this removes 12 characters, leaving "a".
        return hostname[..^(normalizedZoneName.Length + 1)];
    }

    private static string GetFriendlyError(Exception exception)
    {
        return exception.Message;
    }

    /// <summary>
    /// Only PublicLinkUnavailable changes what RunAsync writes. The other reasons end the run
    /// identically.
    /// </summary>
    private enum ShareStopReason
    {
        User,
        Expired,
        PublicLinkUnavailable
    }
}
