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
    }
}
