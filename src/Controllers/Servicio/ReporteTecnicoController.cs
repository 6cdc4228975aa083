/*
 * Exposes technical-service report operations as Web API endpoints, each a thin wrapper around one
 * Reporte method. Every action follows the same steps: read the raw body or route value, resolve
 * the current user's id, eid and uid, and register the request with the usage-statistics service
 * to get a request id. It then builds a Reporte for that user, calls it, and marks the request
 * under that id as succeeded or failed. Exceptions thrown inside the try blocks become a JSON
 * error body built by MiscelaneaWS and are not propagated. The request id is the only state that
 * passes from the registration call to the final mark.
 */
using capadatos;
using Controllers.Miscelanea;
using Controllers.Seguridad;
using IUsuario = Controllers.Seguridad.IUsuario;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using samcore;
using System;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;

namespace Controllers.Servicio
{
    /// <summary>
    /// The class-level Authorize attribute makes every action require an authenticated caller, and
    /// all routes sit under api/servicio.
    /// </summary>
    [RoutePrefix("api/servicio")]
    [System.Web.Http.Authorize]
    public class ReporteTecnicoController : ApiController
    {

        #region Servicios

        /// <summary>
        /// Updates a service file from the raw POST body, which goes unchanged to
        /// Reporte.f_str_actualizarArchivoServicio.
        /// </summary>
        [HttpPost]
        [Route("actArcSer")]
        public async Task<JObject> f_str_actualizarArchivoServicio()
        {
            // The body is read once as a string, so the same text can be both logged and
            // forwarded. Nothing here parses or validates it before the Reporte call.
            string t_str_request = await Request.Content.ReadAsStringAsync();
            IUtilizacionServicios t_obj_registroEstadistica = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string t_str_url = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario t_obj_usuario = new Usuario();
            int t_int_idUsuario = t_obj_usuario.f_int_obtenerIdUsuario();
            int t_int_idPeticion = 0;

            string t_str_version = TokenGenerator.f_str_getClaimValue("version");
            string response = "";
            IMiscelaneaWS t_obj_miscelaneaWS = new MiscelaneaWS();
            // Registration runs before the try, so a failure here or in GetUserIP escapes
            // unhandled instead of becoming a JSON error. The caller field has the form "[ip]
            // [url]".
            t_int_idPeticion = t_obj_registroEstadistica.f_int_registrarPeticion(t_int_idUsuario, "[" + t_obj_miscelaneaWS.GetUserIP() + "] [" + t_str_url + "]", "ort", "f_str_actualizarArchivoServicio", t_str_request);
            try
            {
                // A new Reporte is built per request from the current user's id, eid and uid, so
                // each call runs in that user's context.
                IReporte t_obj_reporte = new Reporte(t_int_idUsuario, t_obj_usuario.f_str_obtenerEid(), t_obj_usuario.f_str_obtenerUid());
                // The second argument, true, is passed through as is. Its effect lies inside
                // Reporte.
                response = t_obj_reporte.f_str_actualizarArchivoServicio(t_str_request, true);

                // A success entry reads "CORRECTO|<id> | <response>", so the full response text
                // also lands in the log.
                t_obj_registroEstadistica.s_marcarRespuestaPeticion(t_int_idPeticion, true, respuesta.CORRECTO.ToString() + "|" + t_int_idPeticion.ToString() + " | " + response, false);
            }
            catch (Exception error)
            {
                // f_job_armarRespuesta gets no data and only the exception message, producing the
                // error JSON returned to the client.
                response = t_obj_miscelaneaWS.f_job_armarRespuesta(null, error.Message).ToString();
                // Concatenating the exception object logs its ToString text, which includes the
                // type, the message and the stack trace.
                t_obj_registroEstadistica.s_marcarRespuestaPeticion(t_int_idPeticion, false, respuesta.ERROR_FATAL.ToString() + "|" + error);
            }
            // The parse sits outside the try. If either the Reporte result or the error builder
            // returns text that is not a JSON object, the parse exception leaves the action
            // unhandled.
            return JObject.Parse(response);
        }

        /// <summary>
        /// Creates a report from the raw POST body. The flow and logging match the file-update
        /// action; only the Reporte method and the logged method name differ.
        /// </summary>
        [HttpPost]
        [Route("reporte")]
        public async Task<JObject> f_str_crearReporte()
        {
            string t_str_request = await Request.Content.ReadAsStringAsync();
            IUtilizacionServicios t_obj_registroEstadistica = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string t_str_url = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario t_obj_usuario = new Usuario();
            int t_int_idUsuario = t_obj_usuario.f_int_obtenerIdUsuario();
            int t_int_idPeticion = 0;
            string response = "";
            IMiscelaneaWS t_obj_miscelaneaWS = new MiscelaneaWS();
            t_int_idPeticion = t_obj_registroEstadistica.f_int_registrarPeticion(t_int_idUsuario, "[" + t_obj_miscelaneaWS.GetUserIP() + "] [" + t_str_url + "]", "ort", "f_str_crearReporte", t_str_request);
            try
            {
                IReporte t_obj_reporte = new Reporte(t_int_idUsuario, t_obj_usuario.f_str_obtenerEid(), t_obj_usuario.f_str_obtenerUid());
                response = t_obj_reporte.f_str_crearReporte(t_str_request);

                t_obj_registroEstadistica.s_marcarRespuestaPeticion(t_int_idPeticion, true, respuesta.CORRECTO.ToString() + "|" + t_int_idPeticion.ToString() + " | " + response, false);
            }
            catch (Exception error)
            {
                response = t_obj_miscelaneaWS.f_job_armarRespuesta(null, error.Message).ToString();
                t_obj_registroEstadistica.s_marcarRespuestaPeticion(t_int_idPeticion, false, respuesta.ERROR_FATAL.ToString() + "|" + error);
            }
            return JObject.Parse(response);
        }


        /// <summary>
        /// This GET still reads the request body, but the body only reaches the request log. The
        /// helper passes nothing from it to Reporte.
        /// </summary>
        [HttpGet]
        [Route("recibir")]
        public async Task<JObject> f_job_servicioRecibirCliente()
        {
            string t_str_request = await Request.Content.ReadAsStringAsync();
            return JObject.Parse(fp_str_recibirServicios(t_str_request));
        }

        /// <summary>
        /// Unlike the POST actions, this helper rejects a caller whose id is not positive before
        /// building a Reporte. It logs the URL alone as the caller field and puts the client IP in
        /// front of the payload, e.g. "[ip] &lt;body&gt;".
        /// </summary>
        private string fp_str_recibirServicios(String t_str_request)
        {
            String t_str_response = "";
            IUtilizacionServicios t_obj_registroEstadistica = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            String t_str_url = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario t_obj_usuario = new Usuario();
            Int32 t_int_idUsuario = t_obj_usuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS t_obj_miscelaneaWS = new MiscelaneaWS();
            int t_int_idPeticion = t_obj_registroEstadistica.f_int_registrarPeticion(t_int_idUsuario, t_str_url, "ort", "f_job_servicioRecibirCliente", "[" + t_obj_miscelaneaWS.GetUserIP() + "] " + t_str_request);

            // An id of zero or below means no user was resolved, so the else branch answers with
            // an error instead of calling Reporte.
            if (t_int_idUsuario > 0)
            {
                try
                {
                    IReporte t_obj_reporte = new Reporte(t_int_idUsuario, t_obj_usuario.f_str_obtenerEid(), t_obj_usuario.f_str_obtenerUid());


                    // f_str_recibirServiciosCliente takes no arguments, so its result depends only
                    // on the user context given to the Reporte constructor.
                    t_str_response = t_obj_reporte.f_str_recibirServiciosCliente();
                    // This success mark uses the three-argument overload, while the POST actions
                    // pass an extra false.
                    t_obj_registroEstadistica.s_marcarRespuestaPeticion(t_int_idPeticion, true, respuesta.CORRECTO.ToString() + "|" + t_str_response);

                }
                catch (Exception error)
                {
                    t_str_response = t_obj_miscelaneaWS.f_job_armarRespuesta(null, error.Message).ToString();
                    // The failure entry records the message and the stack trace joined by "|", not
                    // the whole exception string.
                    t_obj_registroEstadistica.s_marcarRespuestaPeticion(t_int_idPeticion, false, respuesta.ERROR_FATAL.ToString() + "|" + error.Message + "|" + error.StackTrace);
                }

            }
            else
            {
                // The name comes from HttpContext.Current.User, so the message shows the
                // authenticated identity even though no user id was found for it.
                t_str_response = t_obj_miscelaneaWS.f_job_armarRespuesta(null, "No Existe el usuario " + System.Web.HttpContext.Current.User.Identity.Name).ToString();
                t_obj_registroEstadistica.s_marcarRespuestaPeticion(t_int_idPeticion, false, respuesta.ERROR_FATAL.ToString() + "|" + t_str_response);
            }

            // Every branch assigns the response, so the empty initial value is never what gets
            // returned.
            return t_str_response;


        }

        /// <summary>
        /// Returns the detail of one report for the current user, with the same user check and
        /// logging layout as the receive helper.
        /// </summary>
        [HttpGet]
        [Route("detalleCli/{idReporte}")]
        public JObject f_job_detalleReporte(int idReporte)
        {
            // As with the receive action, parsing happens here, outside the helper's try, so a
            // non-object result throws from the action.
            return JObject.Parse(fp_str_detalleServicio(idReporte));
        }

        private string fp_str_detalleServicio(int p_int_idReporte)
        {
            String t_str_response = "";
            IUtilizacionServicios t_obj_registroEstadistica = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            String t_str_url = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario t_obj_usuario = new Usuario();
            Int32 t_int_idUsuario = t_obj_usuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS t_obj_miscelaneaWS = new MiscelaneaWS();
            // The logged payload is the client IP followed by the report id, e.g. "[ip] 42".
            int t_int_idPeticion = t_obj_registroEstadistica.f_int_registrarPeticion(t_int_idUsuario, t_str_url, "ort", "f_job_detalleReporte", "[" + t_obj_miscelaneaWS.GetUserIP() + "] " + p_int_idReporte);

            if (t_int_idUsuario > 0)
            {
                try
                {
                    IReporte t_obj_reporte = new Reporte(t_int_idUsuario, t_obj_usuario.f_str_obtenerEid(), t_obj_usuario.f_str_obtenerUid());

                    t_str_response = t_obj_reporte.f_str_detalleServicio(p_int_idReporte);
                    // This mark passes true as its last argument, where the other actions pass
                    // false or nothing. What that changes is decided inside the statistics
                    // service.
                    t_obj_registroEstadistica.s_marcarRespuestaPeticion(t_int_idPeticion, true, respuesta.CORRECTO.ToString() + "|" + t_str_response, true);

                }
                catch (Exception error)
                {
                    t_str_response = t_obj_miscelaneaWS.f_job_armarRespuesta(null, error.Message).ToString();
                    t_obj_registroEstadistica.s_marcarRespuestaPeticion(t_int_idPeticion, false, respuesta.ERROR_FATAL.ToString() + "|" + error.Message + "|" + error.StackTrace);
                }

            }
            else
            {
                // A caller without a positive id gets the same "No Existe el usuario" error as in
                // the receive helper, and the report is never read.
                t_str_response = t_obj_miscelaneaWS.f_job_armarRespuesta(null, "No Existe el usuario " + System.Web.HttpContext.Current.User.Identity.Name).ToString();
                t_obj_registroEstadistica.s_marcarRespuestaPeticion(t_int_idPeticion, false, respuesta.ERROR_FATAL.ToString() + "|" + t_str_response);
            }

            return t_str_response;
        }

        #region AUTOGUARDADO

        /// <summary>
        /// Autosaves from the POST body. Unlike the other actions, logging here is optional and
        /// decided per method name by RegistrarPeticion.
        /// </summary>
        [HttpPost]
        [Route("autoguardado")]
        public async Task<JObject> f_str_autoguardar()
        {
            string t_str_request = await Request.Content.ReadAsStringAsync();
            // The same string is the RegistrarPeticion key in all three checks below. In the
            // registration call, a separate literal with the same text is logged as the method
            // name.
            string getMetodo = "f_str_autoguardar";
            Int32 t_int_idPeticion = 0;
            IUtilizacionServicios t_obj_registroEstadistica = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string t_str_url = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario t_obj_usuario = new Usuario();
            int t_int_idUsuario = t_obj_usuario.f_int_obtenerIdUsuario();
            string response;
            IMiscelaneaWS t_obj_miscelaneaWS = new MiscelaneaWS();
            // When RegistrarPeticion returns false, the request id stays 0 and no statistics entry
            // is created, but the Reporte call still runs.
            if (t_obj_miscelaneaWS.RegistrarPeticion(getMetodo))
            {
                t_int_idPeticion = t_obj_registroEstadistica.f_int_registrarPeticion(t_int_idUsuario, "[" + t_obj_miscelaneaWS.GetUserIP() + "] [" + t_str_url + "]", "ort", "f_str_autoguardar", t_str_request);
            }
            try
            {
                IReporte t_obj_reporte = new Reporte(t_int_idUsuario, t_obj_usuario.f_str_obtenerEid(), t_obj_usuario.f_str_obtenerUid());
                response = t_obj_reporte.f_str_autoguardar(t_str_request);
                // The gate is asked again rather than cached. The success mark is written only
                // when it answers true at this point.
                if (t_obj_miscelaneaWS.RegistrarPeticion(getMetodo))
                {
                    t_obj_registroEstadistica.s_marcarRespuestaPeticion(t_int_idPeticion, true, respuesta.CORRECTO.ToString() + "|" + t_int_idPeticion.ToString() + " | " + response, false);
                }
            }
            catch (Exception error)
            {
                response = t_obj_miscelaneaWS.f_job_armarRespuesta(null, error.Message).ToString();
                // With logging off, a failure shows up only in the returned JSON error and leaves
                // no statistics entry.
                if (t_obj_miscelaneaWS.RegistrarPeticion(getMetodo))
                {
                    t_obj_registroEstadistica.s_marcarRespuestaPeticion(t_int_idPeticion, false, respuesta.ERROR_FATAL.ToString() + "|" + error);
                }
            }
            // The parse is outside the try here too, so a non-object response escapes as an
            // unhandled exception.
            return JObject.Parse(response);
        }

        /// <summary>
        /// Autosaves attachments using the same optional logging scheme as the autosave action.
        /// </summary>
        [HttpPost]
        [Route("autoguardado/adjuntos")]
        public async Task<JObject> f_str_autoguardarAdjuntos()
        {
            string t_str_request = await Request.Content.ReadAsStringAsync();
            // One variable supplies both the RegistrarPeticion key and the logged method name, so
            // the two cannot drift apart.
            string t_str_getMetodo = "f_str_autoguardarAdjuntos";
            Int32 t_int_idPeticion = 0;
            IUtilizacionServicios t_obj_registroEstadistica = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string t_str_url = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario t_obj_usuario = new Usuario();
            int t_int_idUsuario = t_obj_usuario.f_int_obtenerIdUsuario();
            string response;
            IMiscelaneaWS t_obj_miscelaneaWS = new MiscelaneaWS();
            if (t_obj_miscelaneaWS.RegistrarPeticion(t_str_getMetodo))
            {
                t_int_idPeticion = t_obj_registroEstadistica.f_int_registrarPeticion(t_int_idUsuario, "[" + t_obj_miscelaneaWS.GetUserIP() + "] [" + t_str_url + "]", "ort", t_str_getMetodo, t_str_request);
            }
            try
            {
                IReporte t_obj_reporte = new Reporte(t_int_idUsuario, t_obj_usuario.f_str_obtenerEid(), t_obj_usuario.f_str_obtenerUid());
                // The raw body goes to Reporte unchanged. Any parsing or validation of the
                // attachment data happens there.
                response = t_obj_reporte.f_str_autoguardarAdjuntos(t_str_request);
                if (t_obj_miscelaneaWS.RegistrarPeticion(t_str_getMetodo))
                {
                    t_obj_registroEstadistica.s_marcarRespuestaPeticion(t_int_idPeticion, true, respuesta.CORRECTO.ToString() + "|" + t_int_idPeticion.ToString() + " | " + response, false);
                }
            }
            catch (Exception error)
            {
                response = t_obj_miscelaneaWS.f_job_armarRespuesta(null, error.Message).ToString();
                if (t_obj_miscelaneaWS.RegistrarPeticion(t_str_getMetodo))
                {
                    t_obj_registroEstadistica.s_marcarRespuestaPeticion(t_int_idPeticion, false, respuesta.ERROR_FATAL.ToString() + "|" + error);
                }
            }
            return JObject.Parse(response);
        }

        /// <summary>
        /// Receives service signatures from the POST body and logs each request without any gate,
        /// like the report actions.
        /// </summary>
        [HttpPost]
        [Route("recibirFirmas")]
        public async Task<JObject> f_str_recibirFirmaServicios()
        {
            string t_str_request = await Request.Content.ReadAsStringAsync();
            IUtilizacionServicios t_obj_registroEstadistica = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string t_str_url = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario t_obj_usuario = new Usuario();
            int t_int_idUsuario = t_obj_usuario.f_int_obtenerIdUsuario();
            int t_int_idPeticion = 0;
            string response = "";
            IMiscelaneaWS t_obj_miscelaneaWS = new MiscelaneaWS();
            // The whole raw body is stored as the logged payload before processing starts.
            t_int_idPeticion = t_obj_registroEstadistica.f_int_registrarPeticion(t_int_idUsuario, "[" + t_obj_miscelaneaWS.GetUserIP() + "] [" + t_str_url + "]", "ort", "f_str_recibirFirmaServicios", t_str_request);
            try
            {
                IReporte t_obj_reporte = new Reporte(t_int_idUsuario, t_obj_usuario.f_str_obtenerEid(), t_obj_usuario.f_str_obtenerUid());
                // Signatures arrive in the raw body. Large payloads are also copied into the
                // request log above.
                response = t_obj_reporte.f_str_recibirFirmaServicios(t_str_request);

                t_obj_registroEstadistica.s_marcarRespuestaPeticion(t_int_idPeticion, true, respuesta.CORRECTO.ToString() + "|" + t_int_idPeticion.ToString() + " | " + response, false);
            }
            catch (Exception error)
            {
                // A failure still returns a JSON error body to the client rather than an HTTP
                // error status.
                response = t_obj_miscelaneaWS.f_job_armarRespuesta(null, error.Message).ToString();
                t_obj_registroEstadistica.s_marcarRespuestaPeticion(t_int_idPeticion, false, respuesta.ERROR_FATAL.ToString() + "|" + error);
            }
            return JObject.Parse(response);
        }

        /// <summary>
        /// Lists the autosaved entries for the given idOT. Besides the class-level Authorize
        /// attribute, this action also carries BasicAuthFilter.
        /// </summary>
        [HttpGet]
        [BasicAuthFilter]
        [Route("autoguardado/ot/{idOT}")]
        public JObject f_str_obtenerAutoguardadosXOT(string idOT)
        {
            IUtilizacionServicios t_obj_registroEstadistica = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string t_str_url = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario t_obj_usuario = new Usuario();
            int t_int_idUsuario = t_obj_usuario.f_int_obtenerIdUsuario();
            int t_int_idPeticion;
            string response;
            IMiscelaneaWS t_obj_miscelaneaWS = new MiscelaneaWS();
            // The raw idOT string is logged before any parsing, so non-numeric values are recorded
            // too.
            t_int_idPeticion = t_obj_registroEstadistica.f_int_registrarPeticion(t_int_idUsuario, "[" + t_obj_miscelaneaWS.GetUserIP() + "] [" + t_str_url + "]", "ort", "f_str_obtenerAutoguardadosXOT", idOT);
            try
            {
                IReporte t_obj_reporte = new Reporte(t_int_idUsuario, t_obj_usuario.f_str_obtenerEid(), t_obj_usuario.f_str_obtenerUid());
                // int.Parse sits inside the try. An idOT such as "abc" throws a FormatException,
                // and a value above Int32.MaxValue throws an OverflowException. Both come back as
                // a JSON error with a failed mark.
                response = t_obj_reporte.f_str_obtenerAutoguardadosXOT(int.Parse(idOT));
                t_obj_registroEstadistica.s_marcarRespuestaPeticion(t_int_idPeticion, true, respuesta.CORRECTO.ToString() + "|" + t_int_idPeticion.ToString() + " | " + response, false);
            }
            catch (Exception error)
            {
                response = t_obj_miscelaneaWS.f_job_armarRespuesta(null, error.Message).ToString();
                t_obj_registroEstadistica.s_marcarRespuestaPeticion(t_int_idPeticion, false, respuesta.ERROR_FATAL.ToString() + "|" + error);
            }
            // The parse is outside the try, so only a valid JSON object string from Reporte or the
            // error builder returns normally.
            return JObject.Parse(response);
        }
        #endregion
        #endregion
    }
}
