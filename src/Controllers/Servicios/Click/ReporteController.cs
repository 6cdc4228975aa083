/*
 * Exposes three endpoints under api/cli. Two authenticated POST actions take a raw report body and
 * hand it to Reporte.f_str_reportar, then answer in XML. Before any work, each action registers
 * the request with the usage-logging service, including the caller's IP and URL. It stores the
 * returned id in Global.g_int_idPeticion and later marks that same id with the outcome. The
 * anonymous GET action reads a token and an id from the query string, fetches a file through
 * Archivos, and returns the reply parsed as a JSON object.
 */
using System;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Xml.Serialization;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Controllers.Seguridad;
using IUsuario = Controllers.Seguridad.IUsuario;
using Controllers.Miscelanea;
using BRIVINEX;
using samcore;


namespace Controllers.Servicios.Click
{
    /// <summary>
    /// These attributes apply to every action here. Only the action marked AllowAnonymous is let
    /// through without a user.
    /// </summary>
    [Authorize]
    [BasicAuthFilter]
    [RoutePrefix("api/cli")]
    public class ReporteController : ApiController
    {
        /// <summary>
        /// Served at POST api/cli/reporte and logged under the "ort" category.
        /// </summary>
        [HttpPost]
        [Route("reporte")]
        public async Task<string> f_str_reportar()
        {
            // The body is read as raw text, then logged and passed on unchanged.
            string t_str_request = await Request.Content.ReadAsStringAsync();
            IUtilizacionServicios objUtilizacionServicios = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();

            string UrlActual = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario objUsuario = new Usuario();
            int id = objUsuario.f_int_obtenerIdUsuario();
            int rtaId = 0;
            IMiscelaneaWS objMiscelanea = new MiscelaneaWS();
            // Registration happens before processing, so rtaId already exists when the outcome or
            // an exception has to be marked against it.
            rtaId = objUtilizacionServicios.f_int_registrarPeticion(id, "[" + objMiscelanea.GetUserIP() + "] [" + UrlActual + "]", "ort", "f_str_reportar-clickSoftware", t_str_request);
            // Puts this request's log id in a shared Global field. Each action overwrites it.
            Global.g_int_idPeticion = rtaId;

            string rta = "";
            string t_str_codigo = "";
            try
            {
                // The report runs as the authenticated caller. The code it returns through
                // t_str_codigo is stored with the logged outcome.
                IReporte objReporte = new Reporte(id, objUsuario.f_str_obtenerEid(), objUsuario.f_str_obtenerUid());
                rta = objReporte.f_str_reportar(t_str_request, out t_str_codigo);
                // This check ignores case, as the final mapping below does, so the log and the
                // reply agree.
                if (rta.ToLower().StartsWith("ok|"))
                    objUtilizacionServicios.s_marcarRespuestaPeticion(rtaId, true, respuesta.ok.ToString() + "|" + rta, false, t_str_codigo);
                else
                    objUtilizacionServicios.s_marcarRespuestaPeticion(rtaId, false, respuesta.error.ToString() + "|" + rta, false, t_str_codigo);
            }
            catch (Exception e)
            {
                // The exception message becomes the result, so it ends up inside the Error element
                // below. Only the log receives the stack trace.
                rta = e.Message;
                objUtilizacionServicios.s_marcarRespuestaPeticion(rtaId, false, respuesta.error.ToString() + "|" + e.Message + "|" + e.StackTrace, false, t_str_codigo);
            }
            // The scheduler gets XML: Status='1' only for an "ok|" result, otherwise the result or
            // message is wrapped, its markup characters escaped, in an Error element.
            if (rta.ToLower().StartsWith("ok|"))
                rta = "<MessageResult Status='1'/>";
            else
                rta = "<Error>" + System.Security.SecurityElement.Escape(rta) + "</Error>";

            return rta;
        }

        /// <summary>
        /// Served at POST api/cli/reporte/archivo. The flow is the same as the plain report action,
        /// but it is logged under "gen" with its own name.
        /// </summary>
        [HttpPost]
        [Route("reporte/archivo")]
        public async Task<string> f_str_reportarArchivo()
        {
            string t_str_request = await Request.Content.ReadAsStringAsync();
            IUtilizacionServicios objUtilizacionServicios = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();

            string UrlActual = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario objUsuario = new Usuario();
            int id = objUsuario.f_int_obtenerIdUsuario();
            int rtaId = 0;
            IMiscelaneaWS objMiscelanea = new MiscelaneaWS();
            rtaId = objUtilizacionServicios.f_int_registrarPeticion(id, "[" + objMiscelanea.GetUserIP() + "] [" + UrlActual + "]", "gen", "f_str_reportarArchivo-clickSoftware", t_str_request);
            Global.g_int_idPeticion = rtaId;

            string rta = "";
            string t_str_codigo = "";
            try
            {
                IReporte objReporte = new Reporte(id, objUsuario.f_str_obtenerEid(), objUsuario.f_str_obtenerUid());
                rta = objReporte.f_str_reportar(t_str_request, out t_str_codigo);
                // As in the plain report action, this prefix test ignores case, so the log and
                // the reply always agree here.
                if (rta.ToLower().StartsWith("ok|"))
                    objUtilizacionServicios.s_marcarRespuestaPeticion(rtaId, true, respuesta.ok.ToString() + "|" + rta, false, t_str_codigo);
                else
                    objUtilizacionServicios.s_marcarRespuestaPeticion(rtaId, false, respuesta.error.ToString() + "|" + rta, false, t_str_codigo);
            }
            catch (Exception e)
            {
                rta = e.Message;
                objUtilizacionServicios.s_marcarRespuestaPeticion(rtaId, false, respuesta.error.ToString() + "|" + e.Message + "|" + e.StackTrace, false, t_str_codigo);
            }
            // The same XML mapping as the plain report action: Status='1' for an "ok|" result,
            // otherwise an escaped Error element.
            if (rta.ToLower().StartsWith("ok|"))
                rta = "<MessageResult Status='1'/>";
            else
                rta = "<Error>" + System.Security.SecurityElement.Escape(rta) + "</Error>";

            return rta;
        }

        /// <summary>
        /// With no authenticated caller, this action is logged under user id 1 and with an empty
        /// body.
        /// </summary>
        [HttpGet]
        [AllowAnonymous]
        [Route("archivoAWS")]
        public Task<JObject> f_obtenerArchivo()
        {
            string respuesta;
            string UrlActual = HttpContext.Current.Request.Url.AbsoluteUri;
            Uri myUri = new Uri(UrlActual);
            // Get returns null when a parameter is missing, and that null is passed on as it is.
            string token = HttpUtility.ParseQueryString(myUri.Query).Get("t");
            string key = HttpUtility.ParseQueryString(myUri.Query).Get("id");
            IUtilizacionServicios objUtilizacionServicios = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            IMiscelaneaWS objMiscelanea = new MiscelaneaWS();
            int rtaId = objUtilizacionServicios.f_int_registrarPeticion(1, "[" + objMiscelanea.GetUserIP() + "] [" + UrlActual + "]", "gen", "f_obtenerArchivo", string.Empty);
            Global.g_int_idPeticion = rtaId;
            try
            {
                BRIVINEX.Controllers.Clientes.IArchivos objArchivos = new BRIVINEX.Controllers.Clientes.Archivos();
                // The id is the first argument and the token the second.
                respuesta = objArchivos.f_str_obtenerArchivo(key, token);
                objUtilizacionServicios.s_marcarRespuestaPeticion(rtaId, true, samcore.respuesta.ok.ToString() + "|" + respuesta);
            }
            catch (Exception e)
            {
                // On failure, the reply is built from the exception message and 0, so the caller
                // still gets JSON text.
                respuesta = objMiscelanea.f_job_armarRespuesta(null, e.Message, 0).ToString();
                objUtilizacionServicios.s_marcarRespuestaPeticion(rtaId, false, samcore.respuesta.error.ToString() + "|" + e.Message + "|" + e.StackTrace);
            }
            // The work is synchronous, so the result is wrapped with Task.FromResult.
            // JObject.Parse runs outside the try, so if respuesta is not valid JSON, the error
            // surfaces after the log has been marked.
            return Task.FromResult(JObject.Parse(respuesta));
        }
    }
}
