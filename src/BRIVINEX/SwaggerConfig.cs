/*
 * Registers Swagger docs for the Web API through the WebActivatorEx pre-start attribute, so
 * Register runs before the application starts and Application_Start does not need to call it. It
 * describes a single API version, v1 titled BRIVINEX, takes descriptions from the XML docs file,
 * and enables the Swagger UI with default settings.
 */
using System.Web.Http;
using WebActivatorEx;
using BRIVINEX;
using Swashbuckle.Application;

[assembly: PreApplicationStartMethod(typeof(SwaggerConfig), "Register")]

namespace BRIVINEX
{
    using System.Web.Http;
    using WebActivatorEx;
    using BRIVINEX;
    using Swashbuckle.Application;

    public class SwaggerConfig
    {
        protected static string GetXmlCommentsPath()
        {
            // The docs file is expected at bin/BRIVINEX.xml under the app root; if it is absent,
            // IncludeXmlComments fails at startup.
            return System.IO.Path.Combine(System.Web.HttpRuntime.AppDomainAppPath, "bin", "BRIVINEX.xml");
        }
        public static void Register()
        {
            var thisAssembly = typeof(SwaggerConfig).Assembly;

            GlobalConfiguration.Configuration
                .EnableSwagger(c =>
                {
                    c.SingleApiVersion("v1", "BRIVINEX");
                    c.IncludeXmlComments(GetXmlCommentsPath());
                })
                .EnableSwaggerUi(c =>
                {
                });
        }
    }
}
