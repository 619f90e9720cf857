/*
 * Starts Web API routing once per application and makes every request carry session state, which
 * Web API lacks by default. After authorization the request is marked as needing a session; after
 * the handler is chosen, any async handler that is not IRequiresSessionState is wrapped in
 * SessionHandler. SessionHandler only adds the marker interface and forwards each call to the
 * handler it wraps.
 */
using System;
using System.Web;
using System.Web.Http;
using System.Web.SessionState;

namespace MelnoTor._0
{
    public class WebApiApplication : HttpApplication
    {
        protected void Application_Start()
        {
            GlobalConfiguration.Configure(WebApiConfig.Register);
        }

        // Web API has no session by default; the mobile actions read HttpContext.Current.Session.
        protected void Application_PostAuthorizeRequest()
        {
            HttpContext.Current.SetSessionStateBehavior(SessionStateBehavior.Required);
        }

        // Mono's SessionStateModule ignores SetSessionStateBehavior and only asks the handler for IRequiresSessionState.
        protected void Application_PostMapRequestHandler()
        {
            IHttpAsyncHandler handler = Context.Handler as IHttpAsyncHandler;
            // Handlers that already require session, and handlers that are not IHttpAsyncHandler,
            // are left as they are.
            if (handler != null && !(handler is IRequiresSessionState))
            {
                Context.Handler = new SessionHandler(handler);
            }
        }

        private class SessionHandler : IHttpAsyncHandler, IRequiresSessionState
        {
            private readonly IHttpAsyncHandler inner;
            public SessionHandler(IHttpAsyncHandler inner) { this.inner = inner; }
            /// <summary>
            /// Reusability is the wrapped handler's, so the wrapper changes nothing but the
            /// interface it exposes.
            /// </summary>
            public bool IsReusable { get { return inner.IsReusable; } }
            public void ProcessRequest(HttpContext context) { inner.ProcessRequest(context); }
            public IAsyncResult BeginProcessRequest(HttpContext context, AsyncCallback cb, object extraData) { return inner.BeginProcessRequest(context, cb, extraData); }
            public void EndProcessRequest(IAsyncResult result) { inner.EndProcessRequest(result); }
        }
    }
}
