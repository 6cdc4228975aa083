/*
 * Exposes utility endpoints under api/util for uploading an attachment from the raw request body
 * and for fetching definitions by an app route value. Each action logs the request through
 * IUtilizacionServicios, delegates to a new Utilitario built from the current user's id, eid and
 * uid, then marks the log entry with "exitoso|" plus the response, or "error|" plus the message
 * and stack trace. The definitions action logs the URL as origin and the client IP as payload, and
 * passes the app value along when marking the result.
 */
using System;
using System.Web;
using System.Net.Http;
using System.Web.Http;
using System.Threading.Tasks;
using samcore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Controllers.Seguridad;
using IUsuario = Controllers.Seguridad.IUsuario;
using Controllers.Miscelanea;
using enu_respuesta = samcore.respuesta;

namespace Controllers.Utilitario
{
    /// <summary>
    /// All actions require an authenticated caller. Only the definitions action also rejects a
    /// non-positive user id.
    /// </summary>
    [Authorize]
    [RoutePrefix("api/util")]
    public class UtilBearerController : ApiController
    {
        #region archivos
        [HttpPost]
        [Route("adjunto")]
        public async Task<JArray> f_job_procesarAdjunto()
        {
            // The raw body is logged and handed unchanged to f_str_subirAdjunto.
            var requestMsg = await Request.Content.ReadAsStringAsync();

            IUtilizacionServicios objPeticiones = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string url = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario objUsuario = new Usuario();
            int idUsuario = objUsuario.f_int_obtenerIdUsuario();

            string respuesta;
            IMiscelaneaWS objMisc = new MiscelaneaWS();
            int idPeticion = objPeticiones.f_int_registrarPeticion(idUsuario, "[" + objMisc.GetUserIP() + "] [" + url + "]", "util", "f_job_procesarAdjunto", requestMsg);
            try
            {
                IUtilitario utl = new Utilitario(idUsuario, objUsuario.f_str_obtenerEid(), objUsuario.f_str_obtenerUid());
                respuesta = utl.f_str_subirAdjunto(requestMsg);
                objPeticiones.s_marcarRespuestaPeticion(idPeticion, true, enu_respuesta.exitoso.ToString() + "|" + respuesta, false);
            }
            catch (Exception ex)
            {
                // The static helper yields an array, so the text parses with JArray.Parse without
                // extra brackets.
                respuesta = MiscelaneaWS.f_jar_armarRespuestaError(ex.Message).ToString();
                objPeticiones.s_marcarRespuestaPeticion(idPeticion, false, enu_respuesta.error.ToString() + "|" + ex.Message + "|" + ex.StackTrace);
            }
            return JArray.Parse(respuesta);
        }
        #endregion

        [HttpGet]
        [Route("def/{app}")]
        public JObject f_job_definiciones(string app)
        {
            string respuesta = "";

            IUtilizacionServicios objPeticiones = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string url = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario objUsuario = new Usuario();
            int idUsuario = objUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS objMisc = new MiscelaneaWS();
            // The URL fills the origin argument and the bracketed client IP fills the payload
            // argument, the reverse of how the document endpoints log.
            int idPeticion = objPeticiones.f_int_registrarPeticion(idUsuario, url, "gen", "f_job_definiciones", "[" + objMisc.GetUserIP() + "]");
            // A non-positive id skips Utilitario and answers with a single error object naming the
            // identity.
            if (idUsuario > 0)
            {
                try
                {
                    IUtilitario utl = new Utilitario(idUsuario, objUsuario.f_str_obtenerEid(), objUsuario.f_str_obtenerUid());
                    respuesta = utl.f_str_definiciones(app);
                    // The app value is passed as an extra argument when marking both successful
                    // and failed outcomes.
                    objPeticiones.s_marcarRespuestaPeticion(idPeticion, true, enu_respuesta.exitoso.ToString() + "|" + respuesta, false, app);
                }
                catch (Exception ex)
                {
                    respuesta = objMisc.f_job_armarRespuesta(null, ex.Message, 0).ToString();
                    objPeticiones.s_marcarRespuestaPeticion(idPeticion, false, enu_respuesta.error.ToString() + "|" + ex.Message + "|" + ex.StackTrace, false, app);
                }
            }
            else
            {
                respuesta = objMisc.f_job_armarRespuesta(null, "No Existe el usuario " + HttpContext.Current.User.Identity.Name, 0).ToString();
                objPeticiones.s_marcarRespuestaPeticion(idPeticion, false, enu_respuesta.error.ToString() + "|" + respuesta, false, app);
            }
            // Success and error responses are single objects, so all three branches parse as a
            // JObject.
            return JObject.Parse(respuesta);
        }
    }
}
