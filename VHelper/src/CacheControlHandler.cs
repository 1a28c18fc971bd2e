/*
 * Forwards each request to the inner handler, then rewrites a zero or negative Cache-Control
 * max-age on the response to one minute. Responses with no Cache-Control header or no max-age pass
 * through unchanged.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

internal sealed class CacheControlHandler : DelegatingHandler
{
    internal static readonly TimeSpan DefaultMaxAge = TimeSpan.FromMinutes(1d);

    public CacheControlHandler()
    {
    }

    public CacheControlHandler(HttpMessageHandler innerHandler) : base(innerHandler)
    {
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        HttpResponseMessage response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        // A null response or missing header gives a null maxAge, which leaves the response
        // untouched.
        TimeSpan? maxAge = response?.Headers.CacheControl?.MaxAge;
        // For example, max-age=0 becomes 60 seconds, while max-age=30 is kept.
        if (maxAge.HasValue && maxAge.Value <= TimeSpan.Zero)
        {
            response.Headers.CacheControl.MaxAge = DefaultMaxAge;
        }

        return response;
    }
}
