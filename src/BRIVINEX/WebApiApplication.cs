/*
 * On application start, applies WebApiConfig.Register to the global Web API configuration.
 */
using System.Web.Http;

namespace BRIVINEX
{
    public class WebApiApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            GlobalConfiguration.Configure(WebApiConfig.Register);
        }
    }
}
