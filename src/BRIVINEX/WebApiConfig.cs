/*
 * Sets up Web API: attribute routes, a global bearer filter, a token-validation message handler,
 * CORS allowing any origin, header and method, and the conventional api/{controller}/{id} route
 * with an optional id.
 */
using System.Net.Http;
using System.Web.Http;
using Controllers; 
using System.Web.Http.Cors;
using Controllers.Seguridad;

namespace BRIVINEX
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // Web API routes
            config.MapHttpAttributeRoutes();
            config.Filters.Add(new BearerAuthFilter());
            // Message handlers run before filters, so token validation precedes BearerAuthFilter.
            config.MessageHandlers.Add(new TokenValidationHandler());

            var cors = new EnableCorsAttribute("*", "*", "*");
            config.EnableCors(cors);


            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
        }
    }


}
