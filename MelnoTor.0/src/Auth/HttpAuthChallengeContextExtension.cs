using System;
using System.Net.Http.Headers;
using System.Web.Http.Filters;

namespace MelnoTor._0.Auth
{
    public static class HttpAuthChallengeContextExtension
    {
        /// <summary>
        /// add wwwauthenticate header with scheme
        /// </summary>
        /// <param name="context">authchallengecontext</param>
        /// <param name="scheme">scheme</param>
        public static void ChallengeWith(this HttpAuthenticationChallengeContext context, string scheme)
        {
            ChallengeWith(context, new AuthenticationHeaderValue(scheme));
        }

        /// <summary>
        /// add wwwauthenticate header with scheme and parameter
        /// </summary>
        /// <param name="context">authchallengecontext</param>
        /// <param name="scheme">scheme</param>
        /// <param name="parameter">parameter</param>
        public static void ChallengeWith(this HttpAuthenticationChallengeContext context, string scheme, string parameter)
        {
            ChallengeWith(context, new AuthenticationHeaderValue(scheme, parameter));
        }

        /// <summary>
        /// add wwwauthenticate header with authenticationheadervalue
        /// </summary>
        /// <param name="context">authchallengecontext</param>
        /// <param name="challenge">challenge</param>
        public static void ChallengeWith(this HttpAuthenticationChallengeContext context,
            AuthenticationHeaderValue challenge)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            // Wraps the existing result so the 401 from it carries this WWW-Authenticate
            // challenge; calling again adds another layer.
            context.Result = new UnauthorizedResult(challenge, context.Result);
        }
    }
}
