// Stand-in for the Swashbuckle.Core package (not served by any registry here): own code, only the members this
// program calls. EnableSwagger serves GET swagger/docs/{apiVersion}, a Swagger 2.0 document built from Web API's
// ApiExplorer with the summaries of the XML comments file; EnableSwaggerUi serves GET swagger (a redirect) and
// swagger/ui/index, a plain page that lists the operations of that document.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Http.Routing;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace Swashbuckle.Application
{
    public class SwaggerDocsConfig
    {
        internal string m_str_version = "v1";
        internal string m_str_titulo = "";
        internal readonly Dictionary<string, string> m_dic_resumenes = new Dictionary<string, string>();

        public void SingleApiVersion(string version, string title)
        {
            m_str_version = version;
            m_str_titulo = title;
        }

        /// <summary>
        /// The stub keeps only method summaries. Each is keyed by type and method name without the
        /// parameter list, so for overloads the last summary read wins. Swashbuckle also reads the
        /// parameter and remarks text of the comments file.
        /// </summary>
        public void IncludeXmlComments(string filePath)
        {
            foreach (XElement miembro in XDocument.Load(filePath).Descendants("member"))
            {
                string nombre = (string)miembro.Attribute("name");
                string resumen = (string)miembro.Element("summary");
                if (nombre != null && nombre.StartsWith("M:") && resumen != null)
                    m_dic_resumenes[nombre.Split('(')[0].Substring(2)] = resumen.Trim();
            }
        }
    }

    public class SwaggerUiConfig
    {
    }

    public class SwaggerEnabledConfiguration
    {
        private readonly HttpConfiguration m_config;

        internal SwaggerEnabledConfiguration(HttpConfiguration config)
        {
            m_config = config;
        }

        /// <summary>
        /// The configure callback gets an empty SwaggerUiConfig, so no UI setting has any effect.
        /// The page served is a plain list of operations rather than Swashbuckle's swagger-ui.
        /// </summary>
        public void EnableSwaggerUi(Action<SwaggerUiConfig> configure = null)
        {
            configure?.Invoke(new SwaggerUiConfig());
            m_config.Routes.MapHttpRoute("swagger_root", "swagger", null, null, new SwaggerHandler(r =>
            {
                var redireccion = r.CreateResponse(HttpStatusCode.Redirect);
                redireccion.Headers.Location = new Uri(r.RequestUri, "swagger/ui/index");
                return redireccion;
            }));
            m_config.Routes.MapHttpRoute("swagger_ui", "swagger/ui/index", null, null, new SwaggerHandler(r =>
            {
                // The page always fetches ../docs/v1, whatever version SingleApiVersion set.
                // Swashbuckle's UI points at the configured version's document.
                var html = "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Swagger</title></head><body><ul id=\"ops\"></ul>"
                    + "<script>fetch('../docs/v1').then(function(r){return r.json();}).then(function(d){var ul=document.getElementById('ops');"
                    + "Object.keys(d.paths).forEach(function(p){Object.keys(d.paths[p]).forEach(function(m){var li=document.createElement('li');"
                    + "li.textContent=m.toUpperCase()+' '+p+' '+(d.paths[p][m].summary||'');ul.appendChild(li);});});});</script></body></html>";
                return new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(html, Encoding.UTF8, "text/html") };
            }));
        }
    }

    internal class SwaggerHandler : HttpMessageHandler
    {
        private readonly Func<HttpRequestMessage, HttpResponseMessage> m_fun_respuesta;

        public SwaggerHandler(Func<HttpRequestMessage, HttpResponseMessage> respuesta)
        {
            m_fun_respuesta = respuesta;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            return Task.FromResult(m_fun_respuesta(request));
        }
    }

    public static class HttpConfigurationExtensions
    {
        public static SwaggerEnabledConfiguration EnableSwagger(this HttpConfiguration config, Action<SwaggerDocsConfig> configure)
        {
            var docs = new SwaggerDocsConfig();
            configure(docs);
            // The {apiVersion} segment is ignored here, and any value returns the same document.
            // Swashbuckle answers an unknown version with not found.
            config.Routes.MapHttpRoute("swagger_docs", "swagger/docs/{apiVersion}", null, null,
                new SwaggerHandler(r => new HttpResponseMessage(HttpStatusCode.OK)
                {
                    Content = new StringContent(f_job_documento(config, docs, r).ToString(), Encoding.UTF8, "application/json")
                }));
            return new SwaggerEnabledConfiguration(config);
        }

        private static JObject f_job_documento(HttpConfiguration config, SwaggerDocsConfig docs, HttpRequestMessage request)
        {
            var paths = new JObject();
            foreach (ApiDescription api in config.Services.GetApiExplorer().ApiDescriptions)
            {
                string ruta = "/" + api.RelativePath.Split('?')[0];
                var path = (JObject)(paths[ruta] ?? (paths[ruta] = new JObject()));
                var accion = api.ActionDescriptor;
                string resumen;
                docs.m_dic_resumenes.TryGetValue(accion.ControllerDescriptor.ControllerType.FullName + "." + accion.ActionName, out resumen);
                var parametros = new JArray(api.ParameterDescriptions.Select(p => new JObject
                {
                    { "name", p.Name },
                    { "in", p.Source == ApiParameterSource.FromBody ? "body" : (ruta.Contains("{" + p.Name + "}") ? "path" : "query") },
                    { "required", !p.ParameterDescriptor.IsOptional }
                }));
                // In this stub each operation declares only a 200 response, its parameters carry
                // no type or schema, and no definitions are emitted. Swashbuckle derives all of
                // these from the action's types.
                path[api.HttpMethod.Method.ToLowerInvariant()] = new JObject
                {
                    { "tags", new JArray(accion.ControllerDescriptor.ControllerName) },
                    { "operationId", accion.ControllerDescriptor.ControllerName + "_" + accion.ActionName },
                    { "summary", resumen },
                    { "parameters", parametros },
                    { "responses", new JObject { { "200", new JObject { { "description", "OK" } } } } }
                };
            }
            return new JObject
            {
                { "swagger", "2.0" },
                { "info", new JObject { { "version", docs.m_str_version }, { "title", docs.m_str_titulo } } },
                { "host", request.RequestUri.Authority },
                { "basePath", "/" },
                { "schemes", new JArray(request.RequestUri.Scheme) },
                { "paths", paths }
            };
        }
    }
}
