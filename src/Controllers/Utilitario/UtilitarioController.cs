/*
 * Exposes the "api/util" Web API endpoints, which produce PDF reports and documents, build bulk
 * ZIP downloads and report their progress, resend stored requests, return text resources and
 * attachments, and compress logs or delete temporary files. Each action follows the same path: it
 * resolves the caller through a new Usuario and registers a request row through
 * IUtilizacionServicios with "[ip] [url]", the "util" group and its own name. It then hands the
 * work to a Utilitario built for that user. If the call throws, the action marks that row as
 * failed with "ERROR|message|stack trace" and returns an error payload built by MiscelaneaWS
 * instead of letting the exception escape.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using Controllers.Miscelanea;
using Controllers.Seguridad;
using IUsuario = Controllers.Seguridad.IUsuario;
using Newtonsoft.Json.Linq;
using samcore;

namespace Controllers.Utilitario {
    /// <summary>
    /// Every action is behind BasicAuthFilter and Authorize at class level, and the actions that
    /// also carry BearerAuthFilter must pass that filter as well. Failures are returned as an error
    /// payload inside an ordinary result, not as an HTTP error status, so clients have to inspect
    /// the body.
    /// </summary>
    [BasicAuthFilter]
    [System.Web.Http.Authorize]
    [RoutePrefix("api/util")]
    public class UtilitarioController : ApiController {

        #region Api
        [HttpPost]
        [Route("reportepdf")]
        public async Task<JObject> f_job_obtenerReportePDF() {
            // The raw request body is read once as text and passed unchanged both to the request
            // log and to Utilitario, so its JSON shape is whatever Utilitario expects.
            string t_str_parametro = await Request.Content.ReadAsStringAsync();
            IUtilizacionServicios t_us_instancia = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string t_str_ruta = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario t_usuario = new Usuario();
            int t_int_idUsuario = t_usuario.f_int_obtenerIdUsuario();
            Controllers.Miscelanea.MiscelaneaWS t_miscelanea = new Controllers.Miscelanea.MiscelaneaWS();
            // Registering comes before the try so that the returned id is available to the catch
            // block; in this action the row is only updated when an exception occurs.
            int t_int_idRpeticion = t_us_instancia.f_int_registrarPeticion(t_int_idUsuario, "[" + t_miscelanea.GetUserIP() + "] [" + t_str_ruta + "]", "util", "f_job_obtenerReportePDF", t_str_parametro);
            string t_str_resultado;
            try
            {
                t_str_resultado = new Utilitario(t_int_idUsuario, t_usuario.f_str_obtenerEid(), t_usuario.f_str_obtenerUid()).f_str_obtenerReportePDF(t_str_parametro);
            }
            catch (Exception e)
            {
                // The error payload is built with a null data part, the exception message and a 0
                // status flag, then turned into text so the single parse at the end handles both
                // outcomes.
                t_str_resultado = t_miscelanea.f_job_armarRespuesta(null, e.Message, 0).ToString();
                t_us_instancia.s_marcarRespuestaPeticion(t_int_idRpeticion, false, respuesta.ERROR + "|" + e.Message + "|" + e.StackTrace);
            }
            // Whatever Utilitario returns must be JSON object text, because it is parsed here
            // after the try block and the parse itself is not guarded.
            return JObject.Parse(t_str_resultado);
        }

        [HttpPost]
        [Route("documentopdf")]
        public async Task<JObject> f_job_obteneDocumentoPDF()
        {
            // Same flow as the PDF report action, but dispatched to the document variant; the body
            // text goes unchanged into both the log and the call.
            string t_str_parametro = await Request.Content.ReadAsStringAsync();
            IUtilizacionServicios t_us_instancia = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string t_str_ruta = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario t_usuario = new Usuario();
            int t_int_idUsuario = t_usuario.f_int_obtenerIdUsuario();
            Controllers.Miscelanea.MiscelaneaWS t_miscelanea = new Controllers.Miscelanea.MiscelaneaWS();
            // The method name logged here is the literal string given, so the log and the C#
            // method name must be kept in step by hand when renaming.
            int t_int_idRpeticion = t_us_instancia.f_int_registrarPeticion(t_int_idUsuario, "[" + t_miscelanea.GetUserIP() + "] [" + t_str_ruta + "]", "util", "f_job_obteneDocumentoPDF", t_str_parametro);
            string t_str_resultado;
            try
            {
                t_str_resultado = new Utilitario(t_int_idUsuario, t_usuario.f_str_obtenerEid(), t_usuario.f_str_obtenerUid()).f_str_obtenerDocumentoPDF(t_str_parametro);
            }
            catch (Exception e)
            {
                t_str_resultado = t_miscelanea.f_job_armarRespuesta(null, e.Message, 0).ToString();
                t_us_instancia.s_marcarRespuestaPeticion(t_int_idRpeticion, false, respuesta.ERROR + "|" + e.Message + "|" + e.StackTrace);
            }
            // As in the report action, a non-object result from Utilitario would fail in this
            // parse, outside the error handling.
            return JObject.Parse(t_str_resultado);
        }

        /// <summary>
        /// Unlike the other actions this one never calls f_int_registrarPeticion, so no request row
        /// is created or marked for a resend run.
        /// </summary>
        [HttpGet]
        [Route("reenvio")]
        public JArray f_job_reenviarPeticiones() {
            IUtilizacionServicios t_us_instancia = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string t_str_ruta = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario t_usuario = new Usuario();
            int t_int_idUsuario = t_usuario.f_int_obtenerIdUsuario();
            MiscelaneaWS t_miscelanea = new MiscelaneaWS();
            string t_str_resultado;
            try
            {
                // The resend result is expected to be JSON array text, because the action returns
                // a JArray.
                t_str_resultado = new Utilitario(t_int_idUsuario, t_usuario.f_str_obtenerEid(), t_usuario.f_str_obtenerUid()).f_str_reenviarPeticiones();
            }
            catch (Exception e)
            {
                // The error object is wrapped in a one-element JArray so that the failure text
                // still parses as an array below; for example a failure yields "[ { ...error... }
                // ]".
                t_str_resultado = new JArray(t_miscelanea.f_job_armarRespuesta(null, e.Message, 0)).ToString();
            }

            return JArray.Parse(t_str_resultado);
        }

        #endregion

        #region APIV2
        /// <summary>
        /// Generar Zip para Reporte Excel Masivo
        /// </summary>
        [HttpPost]
        [Route("documentoMasivoZip")]
        public async Task<JObject> f_job_documentoMasivoZip()
        {
            // This action runs the bulk report synchronously within the request.
            string t_str_parametro = await Request.Content.ReadAsStringAsync();
            IUtilizacionServicios t_us_instancia = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string t_str_ruta = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario t_usuario = new Usuario();
            int t_int_idUsuario = t_usuario.f_int_obtenerIdUsuario();
            Controllers.Miscelanea.MiscelaneaWS t_miscelanea = new Controllers.Miscelanea.MiscelaneaWS();
            int t_int_idRpeticion = t_us_instancia.f_int_registrarPeticion(t_int_idUsuario, "[" + t_miscelanea.GetUserIP() + "] [" + t_str_ruta + "]", "util", "f_job_documentoMasivoZip", t_str_parametro);
            string t_str_resultado;
            try
            {
                // The synchronous bulk call's result is returned to the caller as JSON object
                // text.
                t_str_resultado = new Utilitario(t_int_idUsuario, t_usuario.f_str_obtenerEid(), t_usuario.f_str_obtenerUid()).f_str_ejecutarReporteMasivo(t_str_parametro);
            }
            catch (Exception e)
            {
                t_str_resultado = t_miscelanea.f_job_armarRespuesta(null, e.Message, 0).ToString();
                t_us_instancia.s_marcarRespuestaPeticion(t_int_idRpeticion, false, respuesta.ERROR + "|" + e.Message + "|" + e.StackTrace);
            }
            return JObject.Parse(t_str_resultado);
        }
        /// <summary>
        /// Generar Zip para Reporte Excel Masivo
        /// </summary>
        [HttpPost]
        [Route("descargaMasiva")]
        public async Task<JObject> f_job_descargaMasiva()
        {
            // Same registration flow as the synchronous bulk action; the difference is that the
            // Utilitario call below is awaited.
            string t_str_parametro = await Request.Content.ReadAsStringAsync();
            IUtilizacionServicios t_us_instancia = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string t_str_ruta = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario t_usuario = new Usuario();
            int t_int_idUsuario = t_usuario.f_int_obtenerIdUsuario();
            Controllers.Miscelanea.MiscelaneaWS t_miscelanea = new Controllers.Miscelanea.MiscelaneaWS();
            int t_int_idRpeticion = t_us_instancia.f_int_registrarPeticion(t_int_idUsuario, "[" + t_miscelanea.GetUserIP() + "] [" + t_str_ruta + "]", "util", "f_job_descargaMasiva", t_str_parametro);
            string t_str_resultado;
            try
            {
                // Awaiting the async start keeps exceptions from it inside this try, so they are
                // logged against the registered request like the synchronous errors.
                t_str_resultado = await new Utilitario(t_int_idUsuario, t_usuario.f_str_obtenerEid(), t_usuario.f_str_obtenerUid()).f_str_iniciarReporteMasivoAsync(t_str_parametro);
            }
            catch (Exception e)
            {
                t_str_resultado = t_miscelanea.f_job_armarRespuesta(null, e.Message, 0).ToString();
                t_us_instancia.s_marcarRespuestaPeticion(t_int_idRpeticion, false, respuesta.ERROR + "|" + e.Message + "|" + e.StackTrace);
            }
            // The returned object is parsed after the try, as in the other JSON actions.
            return JObject.Parse(t_str_resultado);
        }

        /// <summary>
        /// The key from the route is logged as the request parameter and passed to Utilitario to
        /// look up the status of a bulk download.
        /// </summary>
        [HttpGet]
        [Route("estadoDescarga/{keyGen}")]
        public JObject f_job_estadoDescarga(string keyGen) {
            IUtilizacionServicios t_us_instancia = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            MiscelaneaWS t_miscelanea = new MiscelaneaWS();
            string t_str_ruta = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario t_usuario = new Usuario();
            int t_int_idUsuario = t_usuario.f_int_obtenerIdUsuario();
            int t_int_idRpeticion = t_us_instancia.f_int_registrarPeticion(t_int_idUsuario, "[" + t_miscelanea.GetUserIP() + "] [" + t_str_ruta + "]", "util", "f_job_estadoDescarga", keyGen);
            string t_str_resultado = "";
            // The Utilitario instance is created before the try block, so an exception from its
            // constructor is not caught or logged by this action.
            IUtilitario t_utilitario = new Utilitario(t_int_idUsuario, t_usuario.f_str_obtenerEid(), t_usuario.f_str_obtenerUid());
            try {
                t_str_resultado = t_utilitario.f_str_estadoDescarga(keyGen);
                // This action also records success, storing "EXITOSO|request id|status text" on
                // the row; for request 42 with status "{...}" the stored text is
                // "EXITOSO|42|{...}".
                t_us_instancia.s_marcarRespuestaPeticion(t_int_idRpeticion, true, respuesta.EXITOSO + "|" + t_int_idRpeticion + "|" + t_str_resultado);
            } catch (Exception e) {
                // A fresh MiscelaneaWS builds the error payload here, the same call the other
                // actions make on their local instance.
                t_str_resultado = new MiscelaneaWS().f_job_armarRespuesta(null, e.Message, 0).ToString();
                t_us_instancia.s_marcarRespuestaPeticion(t_int_idRpeticion, false, respuesta.ERROR + "|" + e.Message + "|" + e.StackTrace);
            }

            return JObject.Parse(t_str_resultado);
        }

        [HttpPost]
        [Route("adjunto/calcularTamano")]
        public IHttpActionResult f_calcularTamanoAdjuntos() {
            IUtilizacionServicios t_us_instancia = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string t_str_ruta = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario t_usuario = new Usuario();
            int t_int_idUsuario = t_usuario.f_int_obtenerIdUsuario();
            MiscelaneaWS t_miscelanea = new MiscelaneaWS();
            // No body is read, so an empty string is logged as the parameter.
            int t_int_idRpeticion = t_us_instancia.f_int_registrarPeticion(t_int_idUsuario, "[" + t_miscelanea.GetUserIP() + "] [" + t_str_ruta + "]", "util", "f_calcularTamanoAdjuntos", string.Empty);
            try {
                IUtilitario t_util = new Utilitario(t_int_idUsuario, t_usuario.f_str_obtenerEid(), t_usuario.f_str_obtenerUid());
                // The result is handed to Ok as an object and serialized by Web API, rather than
                // parsed from text as in the JSON-returning actions.
                return Ok(t_util.f_job_calcularTamanoAdjuntos());
            } catch (Exception e) {
                t_us_instancia.s_marcarRespuestaPeticion(t_int_idRpeticion, false, respuesta.ERROR + "|" + e.Message + "|" + e.StackTrace);
                // The error payload is also wrapped in Ok, so the client receives HTTP 200 for
                // both outcomes.
                return Ok(t_miscelanea.f_job_armarRespuesta(null, e.Message, 0));
            }
        }

        /// <summary>
        /// Recursos de texto por archivo y recurso
        /// </summary>
        [HttpGet]
        [BearerAuthFilter]
        [Route("recursos/{p_str_archivo}/{p_str_key}")]
        public IHttpActionResult f_recursoTexto(string p_str_archivo, string p_str_key) {
            IUtilizacionServicios t_us_instancia = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string t_str_ruta = HttpContext.Current.Request.Url.AbsoluteUri;
            Usuario t_usuario = new Usuario();
            // These later actions read the user id directly from the Usuario field and use the
            // static IP helper instead of a MiscelaneaWS instance.
            int t_int_idRpeticion = t_us_instancia.f_int_registrarPeticion(t_usuario.m_int_idUsuario, "[" + MiscelaneaWS.f_str_getUserIP() + "] [" + t_str_ruta + "]", "util", "f_recursoTexto", string.Empty);

            try {
                // The parameterless Utilitario constructor is used here, so this lookup is not
                // tied to the caller's id, eid or uid.
                IUtilitario t_util = new Utilitario();
                // Both route segments go straight through as file and key, and the lookup result
                // is serialized by Web API.
                return Ok(t_util.f_job_obtenerTextoRecurso(p_str_archivo, p_str_key));
            } catch (Exception e) {
                t_us_instancia.s_marcarRespuestaPeticion(t_int_idRpeticion, false, respuesta.ERROR + "|" + e.Message + "|" + e.StackTrace);
                // Errors here use f_job_armarRespuestaError, which takes only the message, instead
                // of the three-argument builder.
                return Ok(MiscelaneaWS.f_job_armarRespuestaError(e.Message));
            }
        }

        /// <summary>
        /// Recursos de texto por archivo
        /// </summary>
        [HttpGet]
        [BearerAuthFilter]
        [Route("recursos/{p_str_archivo}")]
        public IHttpActionResult f_recursosXArchivo(string p_str_archivo) {
            IUtilizacionServicios t_us_instancia = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string t_str_ruta = HttpContext.Current.Request.Url.AbsoluteUri;
            Usuario t_usuario = new Usuario();
            int t_int_idRpeticion = t_us_instancia.f_int_registrarPeticion(t_usuario.m_int_idUsuario, "[" + MiscelaneaWS.f_str_getUserIP() + "] [" + t_str_ruta + "]", "util", "f_recursosXArchivo", string.Empty);

            try {
                // Only the file segment is passed, to fetch that file's resources through a
                // Utilitario created without user data.
                IUtilitario t_util = new Utilitario();
                return Ok(t_util.f_job_obtenerRecursosXArchivo(p_str_archivo));
            } catch (Exception e) {
                t_us_instancia.s_marcarRespuestaPeticion(t_int_idRpeticion, false, respuesta.ERROR + "|" + e.Message + "|" + e.StackTrace);
                // As in the single-key action, failures come back as Ok with an error payload
                // after the row is marked.
                return Ok(MiscelaneaWS.f_job_armarRespuestaError(e.Message));
            }
        }

        /// <summary>
        /// adjuntos por tabla e id
        /// </summary>
        [HttpGet]
        [BearerAuthFilter]
        [Route("adjuntos/{p_str_tabla}/{p_str_id}")]
        public IHttpActionResult f_obtenerAdjuntosXtabla(string p_str_tabla, string p_str_id) {
            IUtilizacionServicios t_us_instancia = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string t_str_ruta = HttpContext.Current.Request.Url.AbsoluteUri;
            Usuario t_usuario = new Usuario();
            int t_int_idRpeticion = t_us_instancia.f_int_registrarPeticion(t_usuario.m_int_idUsuario, "[" + MiscelaneaWS.f_str_getUserIP() + "] [" + t_str_ruta + "]", "util", "f_obtenerAdjuntosXtabla", string.Empty);

            try {
                // The table and id route segments are passed unchanged as strings; Utilitario is
                // built from the caller's id, eid and uid fields.
                JObject t_job_resultado = new Utilitario(t_usuario.m_int_idUsuario, t_usuario.m_str_eid, t_usuario.m_str_uid).f_job_obtenerAdjuntosXtabla(p_str_tabla, p_str_id);
                // On success the whole result object is written to the log through string.Format,
                // which calls JObject.ToString, so the stored text is "EXITOSO|" followed by the
                // JSON.
                t_us_instancia.s_marcarRespuestaPeticion(t_int_idRpeticion, true, string.Format("{0}|{1}", respuesta.EXITOSO, t_job_resultado));
                return Ok(t_job_resultado);
            } catch (Exception e) {
                t_us_instancia.s_marcarRespuestaPeticion(t_int_idRpeticion, false, string.Format("{0}|{1}|{2}", respuesta.ERROR, e.Message, e.StackTrace));
                // This error path uses f_jar_armarRespuestaError, a different builder from the one
                // in the resource actions.
                return Ok(MiscelaneaWS.f_jar_armarRespuestaError(e.Message));
            }
        }

        /// <summary>
        /// Comprimie los log desde una fecha
        /// </summary>
        [HttpGet]
        [BearerAuthFilter]
        [Route("comprimirLogs/{fechaCompresion}")]
        public IHttpActionResult f_logComprimir(string fechaCompresion) {
            IUtilizacionServicios t_us_instancia = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string t_str_ruta = HttpContext.Current.Request.Url.AbsoluteUri;
            Usuario t_usuario = new Usuario();
            // Marks the request row only on failure.
            int t_int_idRpeticion = t_us_instancia.f_int_registrarPeticion(t_usuario.m_int_idUsuario, "[" + MiscelaneaWS.f_str_getUserIP() + "] [" + t_str_ruta + "]", "util", "f_logComprimir", string.Empty);

            try {
                // MapPath("~") resolves the physical root folder of the web application, and the
                // date from the route goes through as raw text, so any parsing or validation
                // happens in Utilitario.
                new Utilitario(t_usuario.m_int_idUsuario, t_usuario.m_str_eid, t_usuario.m_str_uid).f_vd_logComprimir(HttpContext.Current.Server.MapPath("~"), fechaCompresion);
            } catch (Exception e) {
                t_us_instancia.s_marcarRespuestaPeticion(t_int_idRpeticion, false, respuesta.ERROR + "|" + e.Message + "|" + e.StackTrace);
                return Ok(MiscelaneaWS.f_jar_armarRespuestaError(e.Message));
            }
            // On success nothing is returned but an empty 200 response.
            return Ok();
        }

        /// <summary>
        /// Elimina los archivos temporales
        /// </summary>
        [HttpGet]
        [BearerAuthFilter]
        [Route("eliminarTemp")]
        public IHttpActionResult f_eliminarTemp() {
            IUtilizacionServicios t_us_instancia = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string t_str_ruta = HttpContext.Current.Request.Url.AbsoluteUri;
            Usuario t_usuario = new Usuario();
            // The request row is marked only on failure.
            int t_int_idRpeticion = t_us_instancia.f_int_registrarPeticion(t_usuario.m_int_idUsuario, "[" + MiscelaneaWS.f_str_getUserIP() + "] [" + t_str_ruta + "]", "util", "f_eliminarTemp", string.Empty);

            try {
                // The temporary-file cleanup takes no input from the request apart from the
                // caller's identity fields.
                new Utilitario(t_usuario.m_int_idUsuario, t_usuario.m_str_eid, t_usuario.m_str_uid).f_vd_eliminarTemp();
            } catch (Exception e) {
                t_us_instancia.s_marcarRespuestaPeticion(t_int_idRpeticion, false, respuesta.ERROR + "|" + e.Message + "|" + e.StackTrace);
                return Ok(MiscelaneaWS.f_jar_armarRespuestaError(e.Message));
            }
            // As with log compression, success yields an empty 200 response and leaves the request
            // row as registered.
            return Ok();
        }

        #endregion
    }
}
