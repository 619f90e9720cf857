/*
 * Wraps another action result so a challenge header can be attached after the inner result has
 * produced its response.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

namespace MelnoTor._0.Auth
{
    /// <summary>
    /// Runs the inner result and, when it answers 401, adds the WWW-Authenticate challenge.
    /// </summary>
    public class UnauthorizedResult : IHttpActionResult
    {
        public UnauthorizedResult(AuthenticationHeaderValue challenge, IHttpActionResult innerResult)
        {
            Challenge = challenge;
            InnerResult = innerResult;
        }

        public AuthenticationHeaderValue Challenge { get; }

        public IHttpActionResult InnerResult { get; }

        public async Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
        {
            HttpResponseMessage response = await InnerResult.ExecuteAsync(cancellationToken);
            // The Contains check keeps a challenge that is already present from being added twice;
            // responses with any other status pass through unchanged.
            if (response.StatusCode == HttpStatusCode.Unauthorized && !response.Headers.WwwAuthenticate.Contains(Challenge))
            {
                response.Headers.WwwAuthenticate.Add(Challenge);
            }
            return response;
        }
    }
}
