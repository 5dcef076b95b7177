/*
 * Runs a password-checking reverse proxy on a random loopback port in front of the origin. A
 * request passes with a live session cookie, or with correct Basic credentials, which also mint a
 * new cookie. Otherwise it gets 401, or 429 once too many wrong passwords have been counted.
 * Requests that pass are forwarded to OriginUrl.
 */
using System.Collections.Concurrent;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Yarp.ReverseProxy.Configuration;
using Yarp.ReverseProxy.Forwarder;

namespace GhostlyShare.Hosting.Services.Sharing;

public static class PasswordGate
{
    public static async Task<WebApplication> StartAsync(TunnelRequest request)
    {
        var protection = request.PasswordProtection;
        // Maps each session id to its expiry. This map and the failure counter are shared by every
        // request to this gate.
        var sessions = new ConcurrentDictionary<string, DateTimeOffset>();
        var failedAttempts = 0;
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        // Port 0 lets the operating system choose a free port, which callers read back from Urls
        // after start.
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        builder.Services.AddHttpForwarder();
        var gate = builder.Build();
        gate.Use(async (context, next) =>
        {
            var session = context.Request.Cookies["ghs_session"];
            var authorization = $"{context.Request.Headers.Authorization}";
            // Only the part after the first ':' is used, so "user:pa:ss" yields "pa:ss" and the
            // user name is ignored.
            var password = authorization.StartsWith("Basic ")
                ? Encoding.UTF8.GetString(Convert.FromBase64String(authorization[6..])).Split(':', 2)[^1]
                : null;
            // A missing cookie is looked up as "" because dictionary keys cannot be null. An
            // unknown id returns the default time, which is never in the future.
            if (sessions.GetValueOrDefault(session ?? "") > DateTimeOffset.UtcNow)
            {
                await next(context);
            }
            else if (password is not null && failedAttempts >= protection.MaxAttempts)
            {
                // After MaxAttempts wrong passwords, every further credential attempt gets 429,
                // even a correct one. The counter is never reset, while existing sessions keep
                // working.
                context.Response.StatusCode = 429;
            }
            else if (password is not null && protection.Matches(password))
            {
                // The session id is 64 hex characters from 32 random bytes, and the cookie's
                // MaxAge matches the server-side expiry.
                session = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
                sessions[session] = DateTimeOffset.UtcNow + protection.SessionDuration;
                context.Response.Cookies.Append("ghs_session", session, new() { HttpOnly = true, MaxAge = protection.SessionDuration });
                await next(context);
            }
            else
            {
                // A request without credentials only receives the challenge and does not count as
                // a failure.
                if (password is not null)
                {
                    Interlocked.Increment(ref failedAttempts);
                }

                context.Response.StatusCode = 401;
                context.Response.Headers.WWWAuthenticate = "Basic realm=\"ghs\"";
            }
        });
        var clientConfig = new HttpClientConfig { DangerousAcceptAnyServerCertificate = request.AllowInvalidOriginCertificate };
        var client = new ForwarderHttpClientFactory().CreateClient(new() { NewConfig = clientConfig });
        // Catch-all route: every path is forwarded to OriginUrl.
        gate.MapForwarder("/{**path}", request.OriginUrl, ForwarderRequestConfig.Empty, HttpTransformer.Default, client);
        await gate.StartAsync();
        return gate;
    }
}
