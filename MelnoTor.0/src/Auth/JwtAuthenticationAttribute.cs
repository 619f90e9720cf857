/*
 * Web API authentication filter that reads a Bearer token and validates it through
 * JwtAuthManager.GetPrincipal. It splits the principal's name on commas into user name, company
 * index and role ID, writes them into SessionManager and then sets the request principal. Any
 * failure sets an AuthFailureResult as the error result and leaves the principal and session
 * untouched. ChallengeAsync asks for a Bearer challenge on the outgoing result.
 */
using System;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Filters;
using PACT.COMMON;

namespace MelnoTor._0.Auth
{
    /// <summary>
    /// Lets a request through only with a valid "Authorization: Bearer" token, and makes the
    /// token's user, company and role the signed-in context of the actions.
    /// </summary>
    public class JwtAuthenticationAttribute : Attribute, IAuthenticationFilter
    {
        public bool AllowMultiple
        {
            get { return false; }
        }

        public Task AuthenticateAsync(HttpAuthenticationContext context, CancellationToken cancellationToken)
        {
            AuthenticationHeaderValue authorization = context.Request.Headers.Authorization;
            // The scheme comparison is case-sensitive, so a header using "bearer" counts as
            // missing.
            if (authorization == null || authorization.Scheme != "Bearer" || string.IsNullOrEmpty(authorization.Parameter))
            {
                context.ErrorResult = new AuthFailureResult("Missing Jwt Token", context.Request);
                return Task.FromResult(0);
            }

            ClaimsPrincipal principal = JwtAuthManager.GetPrincipal(authorization.Parameter);
            // A null identity name becomes "", which splits into one element and so fails the
            // length check below.
            string[] values = principal == null ? null : (principal.Identity.Name ?? "").Split(',');
            int companyIndex = 0, roleID = 0;
            // For example "alice,2,5" gives user alice, company 2 and role 5; "alice,x,5" fails
            // the parse and is rejected, and fields past the third are ignored.
            if (values == null || values.Length < 3 || !int.TryParse(values[1], out companyIndex) || !int.TryParse(values[2], out roleID))
            {
                context.ErrorResult = new AuthFailureResult("Invalid token", context.Request);
                return Task.FromResult(0);
            }

            // Session values are written only after every check has passed.
            SessionManager.UserName = values[0];
            SessionManager.CompanyIndex = companyIndex;
            SessionManager.RoleID = roleID;
            context.Principal = principal;
            return Task.FromResult(0);
        }

        public Task ChallengeAsync(HttpAuthenticationChallengeContext context, CancellationToken cancellationToken)
        {
            context.ChallengeWith("Bearer");
            return Task.FromResult(0);
        }
    }
}
