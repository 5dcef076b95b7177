/*
 * Builds the object graph by hand, runs the dispatcher on the process arguments and returns its
 * exit code. Single instances of the output, scanner, tunnel service, custom domain provider,
 * secret reader and JSON writer are shared by every command that takes them.
 */
using GhostlyShare.Cli.Commands;
using GhostlyShare.Cli.Services;
using GhostlyShare.Core.Services.Discovery;
using GhostlyShare.Hosting.Services.CustomDomains;
using GhostlyShare.Hosting.Services.Sharing;

var output = new ConsoleOutput();
var scanner = new LocalAppScanner();
// The same tunnel service instance goes to the session service and to ShareCommand, so both act on
// one list of cloudflared processes.
var tunnelService = new CloudflaredTunnelService();
var customDomainProvider = new CloudflareCustomDomainProvider();
var secretReader = new ConsoleSecretReader(new ConsoleKeyReader(), output);
var jsonLineWriter = new JsonLineWriter(output);
// customDomainProvider fills two ShareCommand parameters. The health monitor is passed as a
// factory, so each call creates a new instance.
var dispatcher = new CliCommandDispatcher(
    new GhostlyShare.Cli.Parsing.CliParser(),
    new HelpCommand(output),
    new VersionCommand(new AssemblyVersionProvider(), output),
    new ShareCommand(
        new LocalShareTargetResolver(scanner),
        new PublicLinkSessionService(tunnelService),
        tunnelService,
        customDomainProvider,
        customDomainProvider,
        new TunnelPasswordProtectionService(),
        new TunnelPasswordPolicy(),
        secretReader,
        new EnvironmentReader(),
        new ConsoleShareLifetime(),
        new PublicLinkExpirationScheduler(),
        () => new PublicLinkHealthMonitor(),
        jsonLineWriter,
        output),
    new ScanCommand(scanner, jsonLineWriter, output),
    new DoctorCommand(customDomainProvider, output),
    new CloudflareCommand(customDomainProvider, secretReader, output),
    output);
return await dispatcher.RunAsync(args);
