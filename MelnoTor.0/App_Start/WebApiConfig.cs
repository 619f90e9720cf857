/*
 * Configures Web API routes and JSON output.
 */
using System.Net.Http.Headers;
using System.Web.Http;

namespace MelnoTor._0
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            config.MapHttpAttributeRoutes();

            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{action}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );

            // A request whose Accept header asks for text/html now matches the JSON formatter, so
            // the JSON body goes out with a text/html content type.
            config.Formatters.JsonFormatter.SupportedMediaTypes.Add(new MediaTypeHeaderValue("text/html"));
        }
    }
}
