using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using GhostlyShare.Core.Models.Tunnel;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Yarp.ReverseProxy.Configuration;
using Yarp.ReverseProxy.Forwarder;

namespace GhostlyShare.Hosting.Services.Sharing;

public sealed class PasswordGate : IAsyncDisposable
{
    private readonly ConcurrentDictionary<string, DateTimeOffset> _sessions = new();
    private readonly TunnelPasswordProtection _protection;
    private readonly WebApplication _app;
    private int _failedAttempts;

    private PasswordGate(TunnelRequest request)
    {
        _protection = request.PasswordProtection;
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        builder.Services.AddHttpForwarder();
        _app = builder.Build();
        _app.Use(AuthorizeAsync);
        var clientConfig = new HttpClientConfig { DangerousAcceptAnyServerCertificate = request.AllowInvalidOriginCertificate };
        var client = new ForwarderHttpClientFactory().CreateClient(new ForwarderHttpClientContext { NewConfig = clientConfig });
        _app.MapForwarder("/{**path}", request.OriginUrl, ForwarderRequestConfig.Empty, HttpTransformer.Default, client);
    }

    public string Url => _app.Urls.First();

    public static async Task<PasswordGate> StartAsync(TunnelRequest request)
    {
        var gate = new PasswordGate(request);
        await gate._app.StartAsync().ConfigureAwait(false);
        return gate;
    }

    public async ValueTask DisposeAsync()
    {
        await _app.DisposeAsync().ConfigureAwait(false);
    }

    private async Task AuthorizeAsync(HttpContext context, Func<Task> next)
    {
        var session = context.Request.Cookies["ghs_session"];
        var authorization = context.Request.Headers.Authorization.ToString();
        var password = authorization.StartsWith("Basic ")
            ? Encoding.UTF8.GetString(Convert.FromBase64String(authorization[6..])).Split(':', 2)[^1]
            : null;
        if (session is not null && _sessions.TryGetValue(session, out var expiresAt) && expiresAt > DateTimeOffset.UtcNow)
        {
            await next().ConfigureAwait(false);
        }
        else if (password is not null && _failedAttempts >= _protection.MaxAttempts)
        {
            context.Response.StatusCode = StatusCodes.Status429TooManyRequests;
        }
        else if (password is not null && _protection.Matches(password))
        {
            session = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            _sessions[session] = DateTimeOffset.UtcNow + _protection.SessionDuration;
            context.Response.Cookies.Append("ghs_session", session, new() { HttpOnly = true, MaxAge = _protection.SessionDuration });
            await next().ConfigureAwait(false);
        }
        else
        {
            if (password is not null)
            {
                Interlocked.Increment(ref _failedAttempts);
            }

            context.Response.StatusCode = StatusCodes.Status401Unauthorized;
            context.Response.Headers.WWWAuthenticate = "Basic realm=\"Ghostly Share\"";
        }
    }
}
