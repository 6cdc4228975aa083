/*
 * Exposes document operations as Web API endpoints under api/docs, and every action follows the
 * same pipeline. It reads the raw body or a route value, resolves the current user's id, and
 * registers the request through IUtilizacionServicios. It then builds a fresh Documentos from the
 * user's id, eid and uid and delegates the work to it. Finally it marks the registered request as
 * successful or failed and parses the returned string into a JArray or JObject. Registration must
 * come first because the id it returns is what each later s_marcarRespuestaPeticion call updates,
 * on both the success and the error path.
 */
using System;
using System.Web;
using System.Net.Http;
using System.Web.Http;
using System.Web.Security;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using samcore;
using Models.Miscelanea;
using Controllers.Miscelanea;
using Controllers.Seguridad;
using IUsuario = Controllers.Seguridad.IUsuario;
using enu_respuesta = samcore.respuesta;

namespace Controllers.Documentos
{  
    /// <summary>
    /// Every action requires an authenticated caller, but only some actions also reject a resolved
    /// user id that is not positive.
    /// </summary>
    [Authorize]   
    [RoutePrefix("api/docs")]    
    public class DocumentosController : ApiController
    {
        #region Envíos y Confirmación de Envíos

        /// <summary>
        /// POST api/docs/solicitud passes the raw body to Documentos.f_str_crearSolicitud. Unlike
        /// crearEntrada, it does not test idUsuario before building Documentos.
        /// </summary>
        [HttpPost]
        [Route("solicitud")]
        public async Task<JArray> f_jar_crearSolicitud()
        {
            // The body is kept as an unparsed string. The same text is stored in the request log
            // and handed to Documentos, so the log holds exactly what the client sent.
            var requestMsg = await Request.Content.ReadAsStringAsync();
            string respuesta = "";

            IUtilizacionServicios objPeticiones = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            // The absolute URI is combined with the client IP into one origin string, shaped like
            // "[ip] [url]", for the log entry.
            string url = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario objUsuario = new Usuario();
            int idUsuario = objUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS objMisc = new MiscelaneaWS();
            // The returned id identifies this log entry. The "doc" tag and the literal method name
            // are what the entry is later found by. The user id is logged even when it is zero or
            // negative.
            int idPeticion = objPeticiones.f_int_registrarPeticion(idUsuario, "[" + objMisc.GetUserIP() + "] [" + url + "]", "doc", "f_jar_crearSolicitud", requestMsg);
            try
            {
                // Documentos is created per request, so no state carries over between calls.
                IDocumentos docs = new Documentos(idUsuario, objUsuario.f_str_obtenerEid(), objUsuario.f_str_obtenerUid());
                respuesta = docs.f_str_crearSolicitud(requestMsg);
                // A success is logged as the enum name "exitoso", a pipe, and the full response
                // text returned by Documentos.
                objPeticiones.s_marcarRespuestaPeticion(idPeticion, true, enu_respuesta.exitoso.ToString() + "|" + respuesta);
            }
            catch (Exception ex)
            {
                // f_job_armarRespuesta yields a single object, and string concatenation calls its
                // ToString. The surrounding brackets turn it into a one-element array so the
                // JArray.Parse below accepts it.
                respuesta = "[" + objMisc.f_job_armarRespuesta(null, ex.Message, 0) + "]";
                // The log keeps "error|message|stack trace", while the client only receives the
                // exception message inside the wrapped response.
                objPeticiones.s_marcarRespuestaPeticion(idPeticion, false, enu_respuesta.error.ToString() + "|" + ex.Message + "|" + ex.StackTrace);
            }
            // Parsing happens outside the try. If Documentos returns text that is not a JSON
            // array, the exception leaves the action after the entry was already marked
            // successful.
            return JArray.Parse(respuesta);
        }

        /// <summary>
        /// POST api/docs/entrada follows the solicitud pipeline, but first checks that the resolved
        /// user id is positive.
        /// </summary>
        [HttpPost]
        [Route("entrada")]
        public async Task<JArray> f_jar_crearEntrada()
        {
            var requestMsg = await Request.Content.ReadAsStringAsync();
            string respuesta = "";
            IUtilizacionServicios objPeticiones = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string url = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario objUsuario = new Usuario();
            int idUsuario = objUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS objMisc = new MiscelaneaWS();
            int idPeticion = objPeticiones.f_int_registrarPeticion(idUsuario, "[" + objMisc.GetUserIP() + "] [" + url + "]", "doc", "f_jar_crearEntrada", requestMsg);
            // A user id of zero or below skips Documentos entirely and produces an error response
            // naming the authenticated identity.
            if (idUsuario > 0)
            {
                try
                {
                    IDocumentos docs = new Documentos(idUsuario, objUsuario.f_str_obtenerEid(), objUsuario.f_str_obtenerUid());
                    respuesta = docs.f_str_crearEntrada(requestMsg);
                    objPeticiones.s_marcarRespuestaPeticion(idPeticion, true, enu_respuesta.exitoso.ToString() + "|" + respuesta);
                }
                catch (Exception ex)
                {
                    respuesta = "[" + objMisc.f_job_armarRespuesta(null, ex.Message, 0) + "]";
                    objPeticiones.s_marcarRespuestaPeticion(idPeticion, false, enu_respuesta.error.ToString() + "|" + ex.Message + "|" + ex.StackTrace);
                }
            }
            else
            {
                // The message uses Identity.Name because no usable id exists. The result is
                // bracketed into an array like the exception path.
                respuesta = "[" + objMisc.f_job_armarRespuesta(null, "No Existe el usuario " + HttpContext.Current.User.Identity.Name, 0) + "]";
                // In this branch the log stores the whole wrapped response text after "error|",
                // not a message and stack trace.
                objPeticiones.s_marcarRespuestaPeticion(idPeticion, false, enu_respuesta.error.ToString() + "|" + respuesta);
            }
            return JArray.Parse(respuesta);
        }

        /// <summary>
        /// POST api/docs/salida is identical to entrada except that it calls f_str_crearSalida and
        /// logs under its own method name.
        /// </summary>
        [HttpPost]
        [Route("salida")]
        public async Task<JArray> f_jar_crearSalida()
        {
            var requestMsg = await Request.Content.ReadAsStringAsync();
            string respuesta = "";
            IUtilizacionServicios objPeticiones = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string url = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario objUsuario = new Usuario();
            int idUsuario = objUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS objMisc = new MiscelaneaWS();
            int idPeticion = objPeticiones.f_int_registrarPeticion(idUsuario, "[" + objMisc.GetUserIP() + "] [" + url + "]", "doc", "f_jar_crearSalida", requestMsg);
            if (idUsuario > 0)
            {
                try
                {
                    IDocumentos docs = new Documentos(idUsuario, objUsuario.f_str_obtenerEid(), objUsuario.f_str_obtenerUid());
                    respuesta = docs.f_str_crearSalida(requestMsg);
                    objPeticiones.s_marcarRespuestaPeticion(idPeticion, true, enu_respuesta.exitoso.ToString() + "|" + respuesta);
                }
                catch (Exception ex)
                {
                    respuesta = "[" + objMisc.f_job_armarRespuesta(null, ex.Message, 0) + "]";
                    objPeticiones.s_marcarRespuestaPeticion(idPeticion, false, enu_respuesta.error.ToString() + "|" + ex.Message + "|" + ex.StackTrace);
                }
            }
            else
            {
                // Same unknown-user response as in entrada: an array holding one error object
                // built from the identity name.
                respuesta = "[" + objMisc.f_job_armarRespuesta(null, "No Existe el usuario " + HttpContext.Current.User.Identity.Name, 0) + "]";
                objPeticiones.s_marcarRespuestaPeticion(idPeticion, false, enu_respuesta.error.ToString() + "|" + respuesta);
            }
            return JArray.Parse(respuesta);
        }

        /// <summary>
        /// POST api/docs/gasto has no user-id check, so Documentos is built with whatever id
        /// f_int_obtenerIdUsuario returned.
        /// </summary>
        [HttpPost]
        [Route("gasto")]
        public async Task<JArray> f_jar_crearGasto()
        {
            var requestMsg = await Request.Content.ReadAsStringAsync();
            string respuesta = "";

            IUtilizacionServicios objPeticiones = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string url = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario objUsuario = new Usuario();
            int idUsuario = objUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS objMisc = new MiscelaneaWS();
            int idPeticion = objPeticiones.f_int_registrarPeticion(idUsuario, "[" + objMisc.GetUserIP() + "] [" + url + "]", "doc", "f_jar_crearGasto", requestMsg);
            try
            {
                IDocumentos docs = new Documentos(idUsuario, objUsuario.f_str_obtenerEid(), objUsuario.f_str_obtenerUid());
                respuesta = docs.f_str_crearGasto(requestMsg);
                objPeticiones.s_marcarRespuestaPeticion(idPeticion, true, enu_respuesta.exitoso.ToString() + "|" + respuesta);
            }
            catch (Exception ex)
            {
                respuesta = "[" + objMisc.f_job_armarRespuesta(null, ex.Message, 0) + "]";
                objPeticiones.s_marcarRespuestaPeticion(idPeticion, false, enu_respuesta.error.ToString() + "|" + ex.Message + "|" + ex.StackTrace);
            }
            return JArray.Parse(respuesta);
        }

        /// <summary>
        /// POST api/docs/ot delegates to f_str_crearOT and expects a JSON array back.
        /// </summary>
        [HttpPost]
        [Route("ot")]
        public async Task<JArray> f_jar_crearOT()
        {
            var requestMsg = await Request.Content.ReadAsStringAsync();
            string respuesta = "";

            IUtilizacionServicios objPeticiones = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string url = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario objUsuario = new Usuario();
            int idUsuario = objUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS objMisc = new MiscelaneaWS();
            int idPeticion = objPeticiones.f_int_registrarPeticion(idUsuario, "[" + objMisc.GetUserIP() + "] [" + url + "]", "doc", "f_jar_crearOT", requestMsg);
            try
            {
                IDocumentos docs = new Documentos(idUsuario, objUsuario.f_str_obtenerEid(), objUsuario.f_str_obtenerUid());
                respuesta = docs.f_str_crearOT(requestMsg);
                objPeticiones.s_marcarRespuestaPeticion(idPeticion, true, enu_respuesta.exitoso.ToString() + "|" + respuesta);
            }
            catch (Exception ex)
            {
                respuesta = "[" + objMisc.f_job_armarRespuesta(null, ex.Message, 0) + "]";
                objPeticiones.s_marcarRespuestaPeticion(idPeticion, false, enu_respuesta.error.ToString() + "|" + ex.Message + "|" + ex.StackTrace);
            }
            return JArray.Parse(respuesta);
        }

        /// <summary>
        /// POST api/docs/cotizacion is logged as "f_jar_crearCOT". The GET route cotizacion/{idCot}
        /// below shares the path prefix but differs in verb and template.
        /// </summary>
        [HttpPost]
        [Route("cotizacion")]
        public async Task<JArray> f_jar_crearCOT()
        {
            var requestMsg = await Request.Content.ReadAsStringAsync();
            string respuesta = "";

            IUtilizacionServicios objPeticiones = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string url = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario objUsuario = new Usuario();
            int idUsuario = objUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS objMisc = new MiscelaneaWS();
            int idPeticion = objPeticiones.f_int_registrarPeticion(idUsuario, "[" + objMisc.GetUserIP() + "] [" + url + "]", "doc", "f_jar_crearCOT", requestMsg);
            try
            {
                IDocumentos docs = new Documentos(idUsuario, objUsuario.f_str_obtenerEid(), objUsuario.f_str_obtenerUid());
                respuesta = docs.f_str_crearCOT(requestMsg);
                objPeticiones.s_marcarRespuestaPeticion(idPeticion, true, enu_respuesta.exitoso.ToString() + "|" + respuesta);
            }
            catch (Exception ex)
            {
                respuesta = "[" + objMisc.f_job_armarRespuesta(null, ex.Message, 0) + "]";
                objPeticiones.s_marcarRespuestaPeticion(idPeticion, false, enu_respuesta.error.ToString() + "|" + ex.Message + "|" + ex.StackTrace);
            }
            return JArray.Parse(respuesta);
        }

        /// <summary>
        /// The GET variant still reads the request body. When a GET arrives without content, an
        /// empty string is passed on to the shared helper.
        /// </summary>
        [HttpGet]    
        [Route("enviar")]
        public async Task<JObject> f_str_enviarDocumentos()
        {
            var requestMsg = await Request.Content.ReadAsStringAsync();
            // The helper returns a single JSON object, hence JObject rather than JArray here.
            return JObject.Parse(fp_str_enviarDocumentos(requestMsg));         
        }

        /// <summary>
        /// The POST variant goes through the same helper, so both verbs are logged under the same
        /// method name "f_str_enviarDocumentos".
        /// </summary>
        [HttpPost]
        [Route("enviar")]
        public async Task<JObject> f_str_enviarDocumentosPost()
        {
            var requestMsg = await Request.Content.ReadAsStringAsync();
            return JObject.Parse(fp_str_enviarDocumentos(requestMsg));
        }

        /// <summary>
        /// Shared by both enviar routes. It returns a string rather than a parsed object so each
        /// action does its own JObject.Parse, which runs outside this helper's try block.
        /// </summary>
        private string fp_str_enviarDocumentos(string t_str_request)
        {
            string respuesta = "";
            IUtilizacionServicios objPeticiones = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string url = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario objUsuario = new Usuario();
            int idUsuario = objUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS objMisc = new MiscelaneaWS();
            int idPeticion = objPeticiones.f_int_registrarPeticion(idUsuario, "[" + objMisc.GetUserIP() + "] [" + url + "]", "doc", "f_str_enviarDocumentos", t_str_request);
            try
            {
                IDocumentos docs = new Documentos(idUsuario, objUsuario.f_str_obtenerEid(), objUsuario.f_str_obtenerUid());
                respuesta = docs.f_str_enviarDocumentos(t_str_request);
                objPeticiones.s_marcarRespuestaPeticion(idPeticion, true, enu_respuesta.exitoso.ToString() + "|" + respuesta);
            }
            catch (Exception ex)
            {
                // Unlike the array endpoints, the error object is not wrapped in brackets, because
                // the callers parse the result as a single JObject.
                respuesta = objMisc.f_job_armarRespuesta(null, ex.Message, 0).ToString();
                objPeticiones.s_marcarRespuestaPeticion(idPeticion, false, enu_respuesta.error.ToString() + "|" + ex.Message + "|" + ex.StackTrace);
            }
            return respuesta;
        } 

        /// <summary>
        /// POST api/docs/confirma returns a single object. Error responses are therefore the bare
        /// object from f_job_armarRespuesta.
        /// </summary>
        [HttpPost]
        [Route("confirma")]
        public async Task<JObject> f_str_confirmarDocumentos()
        {
            var requestMsg = await Request.Content.ReadAsStringAsync();
            string respuesta = "";
            IUtilizacionServicios objPeticiones = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string url = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario objUsuario = new Usuario();
            int idUsuario = objUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS objMisc = new MiscelaneaWS();
            int idPeticion = objPeticiones.f_int_registrarPeticion(idUsuario, "[" + objMisc.GetUserIP() + "] [" + url + "]", "doc", "f_str_confirmarDocumentos", requestMsg);
            try
            {
                IDocumentos docs = new Documentos(idUsuario, objUsuario.f_str_obtenerEid(), objUsuario.f_str_obtenerUid());
                respuesta = docs.f_str_confirmarDocumentos(requestMsg);
                objPeticiones.s_marcarRespuestaPeticion(idPeticion, true, enu_respuesta.exitoso.ToString() + "|" + respuesta);
            }
            catch (Exception ex)
            {
                // ToString on the built object yields JSON text that is immediately parsed back by
                // JObject.Parse below.
                respuesta = objMisc.f_job_armarRespuesta(null, ex.Message, 0).ToString();
                objPeticiones.s_marcarRespuestaPeticion(idPeticion, false, enu_respuesta.error.ToString() + "|" + ex.Message + "|" + ex.StackTrace);
            }
            return JObject.Parse(respuesta);
        }

        /// <summary>
        /// Synchronous GET. The subtipo route segment is both the logged payload and the only
        /// argument given to Documentos.
        /// </summary>
        [HttpGet]   
        [Route("campos/{subtipo}")]
        public JObject f_str_consultarCampos(string subtipo)
        {
            string respuesta = "";
            IUtilizacionServicios objPeticiones = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string url = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario objUsuario = new Usuario();
            int idUsuario = objUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS objMisc = new MiscelaneaWS();
            int idPeticion = objPeticiones.f_int_registrarPeticion(idUsuario, "[" + objMisc.GetUserIP() + "] [" + url + "]", "doc", "f_str_consultarCampos", subtipo);
            try
            {
                IDocumentos docs = new Documentos(idUsuario, objUsuario.f_str_obtenerEid(), objUsuario.f_str_obtenerUid());
                respuesta = docs.f_str_consultarCampos(subtipo);
                objPeticiones.s_marcarRespuestaPeticion(idPeticion, true, enu_respuesta.exitoso.ToString() + "|" + respuesta);
            }
            catch (Exception ex)
            {
                respuesta = objMisc.f_job_armarRespuesta(null, ex.Message, 0).ToString();
                objPeticiones.s_marcarRespuestaPeticion(idPeticion, false, enu_respuesta.error.ToString() + "|" + ex.Message + "|" + ex.StackTrace);
            }
            return JObject.Parse(respuesta);
        }

        /// <summary>
        /// Same shape as campos/{subtipo}, delegating to f_str_consultarEvaluaciones.
        /// </summary>
        [HttpGet]   
        [Route("evaluaciones/{subtipo}")]
        public JObject f_str_consultarEvaluaciones(string subtipo)
        {
            string respuesta = "";
            IUtilizacionServicios objPeticiones = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string url = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario objUsuario = new Usuario();
            int idUsuario = objUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS objMisc = new MiscelaneaWS();
            int idPeticion = objPeticiones.f_int_registrarPeticion(idUsuario, "[" + objMisc.GetUserIP() + "] [" + url + "]", "doc", "f_str_consultarEvaluaciones", subtipo);
            try
            {
                IDocumentos docs = new Documentos(idUsuario, objUsuario.f_str_obtenerEid(), objUsuario.f_str_obtenerUid());
                respuesta = docs.f_str_consultarEvaluaciones(subtipo);
                objPeticiones.s_marcarRespuestaPeticion(idPeticion, true, enu_respuesta.exitoso.ToString() + "|" + respuesta);
            }
            catch (Exception ex)
            {
                respuesta = objMisc.f_job_armarRespuesta(null, ex.Message, 0).ToString();
                objPeticiones.s_marcarRespuestaPeticion(idPeticion, false, enu_respuesta.error.ToString() + "|" + ex.Message + "|" + ex.StackTrace);
            }
            return JObject.Parse(respuesta);
        }

        /// <summary>
        /// There is no input, so an empty string is logged as the payload. The result is expected
        /// to be a JSON array.
        /// </summary>
        [HttpGet]   
        [Route("bandejaServicios")]
        public JArray f_str_bandejaServicios()
        {
            string respuesta = "";
            IUtilizacionServicios objPeticiones = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string url = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario objUsuario = new Usuario();
            int idUsuario = objUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS objMisc = new MiscelaneaWS();
            int idPeticion = objPeticiones.f_int_registrarPeticion(idUsuario, "[" + objMisc.GetUserIP() + "] [" + url + "]", "doc", "f_str_bandejaServicios", "");
            try
            {
                IDocumentos docs = new Documentos(idUsuario, objUsuario.f_str_obtenerEid(), objUsuario.f_str_obtenerUid());
                respuesta = docs.f_str_bandejaServicios();
                objPeticiones.s_marcarRespuestaPeticion(idPeticion, true, enu_respuesta.exitoso.ToString() + "|" + respuesta);
            }
            catch (Exception ex)
            {
                // The static helper already produces an array, so its text is not wrapped in
                // brackets before JArray.Parse.
                respuesta = MiscelaneaWS.f_jar_armarRespuestaError(ex.Message).ToString();
                objPeticiones.s_marcarRespuestaPeticion(idPeticion, false, enu_respuesta.error.ToString() + "|" + ex.Message + "|" + ex.StackTrace);
            }
            return JArray.Parse(respuesta);
        }

        /// <summary>
        /// The id arrives as a string so a non-numeric value reaches this action and can be
        /// answered with a descriptive error instead of failing parameter binding.
        /// </summary>
        [HttpGet]   
        [Route("listaServicio/{idOT}")]
        public JArray f_str_listaServicio(string idOT)
        {
            string respuesta = "";
            IUtilizacionServicios objPeticiones = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string url = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario objUsuario = new Usuario();
            int idUsuario = objUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS objMisc = new MiscelaneaWS();
            int idPeticion = objPeticiones.f_int_registrarPeticion(idUsuario, "[" + objMisc.GetUserIP() + "] [" + url + "]", "doc", "f_str_listaServicio", idOT);
            try
            {
                IDocumentos docs = new Documentos(idUsuario, objUsuario.f_str_obtenerEid(), objUsuario.f_str_obtenerUid());
                int id = 0;
                // For example "15" parses to 15 and is passed on, while "abc", an empty segment or
                // a value beyond Int32 range fails and takes the else branch.
                if (int.TryParse(idOT, out id))
                {
                    respuesta = docs.f_str_listaServicio(id);
                    objPeticiones.s_marcarRespuestaPeticion(idPeticion, true, enu_respuesta.exitoso.ToString() + "|" + respuesta);
                }
                else
                {
                    // Invalid ids are reported with the datoNoExistente type rather than a null
                    // type. The response is bracketed so it parses as an array.
                    var idError = idOT + " no es un valor de id_ot válido";
                    respuesta = "[" + objMisc.f_job_armarRespuesta(enu_tipoRespuestaWS.datoNoExistente.ToString(), idError, 0) + "]";
                    // No exception exists here, so the stack-trace field after the last pipe is
                    // left empty.
                    objPeticiones.s_marcarRespuestaPeticion(idPeticion, false, enu_respuesta.error.ToString() + "|" + idError + "|");
                }
            }
            catch (Exception ex)
            {
                respuesta = "[" + objMisc.f_job_armarRespuesta(null, ex.Message, 0) + "]";
                objPeticiones.s_marcarRespuestaPeticion(idPeticion, false, enu_respuesta.error.ToString() + "|" + ex.Message + "|" + ex.StackTrace);
            }
            return JArray.Parse(respuesta);
        }       

        /// <summary>
        /// POST api/docs/alquiler delegates the raw body to f_str_crearAlquiler and returns the
        /// array it produces.
        /// </summary>
        [HttpPost]
        [Route("alquiler")]
        public async Task<JArray> f_jar_crearAlquiler()
        {
            var requestMsg = await Request.Content.ReadAsStringAsync();
            string respuesta = "";

            IUtilizacionServicios objPeticiones = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string url = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario objUsuario = new Usuario();
            int idUsuario = objUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS objMisc = new MiscelaneaWS();
            int idPeticion = objPeticiones.f_int_registrarPeticion(idUsuario, "[" + objMisc.GetUserIP() + "] [" + url + "]", "doc", "f_jar_crearAlquiler", requestMsg);
            try
            {
                IDocumentos docs = new Documentos(idUsuario, objUsuario.f_str_obtenerEid(), objUsuario.f_str_obtenerUid());
                respuesta = docs.f_str_crearAlquiler(requestMsg);
                objPeticiones.s_marcarRespuestaPeticion(idPeticion, true, enu_respuesta.exitoso.ToString() + "|" + respuesta);
            }
            catch (Exception ex)
            {
                respuesta = "[" + objMisc.f_job_armarRespuesta(null, ex.Message, 0) + "]";
                objPeticiones.s_marcarRespuestaPeticion(idPeticion, false, enu_respuesta.error.ToString() + "|" + ex.Message + "|" + ex.StackTrace);
            }
            return JArray.Parse(respuesta);
        }

        /// <summary>
        /// GET api/docs/cotizacion/{idCot} returns one object, so the invalid-id and exception
        /// responses are not bracketed.
        /// </summary>
        [HttpGet]   
        [Route("cotizacion/{idCot}")]
        public JObject f_str_infoCotizacion(string idCot)
        {
            string respuesta = "";
            IUtilizacionServicios objPeticiones = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string url = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario objUsuario = new Usuario();
            int idUsuario = objUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS objMisc = new MiscelaneaWS();
            int idPeticion = objPeticiones.f_int_registrarPeticion(idUsuario, "[" + objMisc.GetUserIP() + "] [" + url + "]", "doc", "f_str_infoCotizacion", idCot);
            try
            {
                IDocumentos docs = new Documentos(idUsuario, objUsuario.f_str_obtenerEid(), objUsuario.f_str_obtenerUid());
                int id = 0;
                // A non-numeric idCot never reaches f_str_obtenerCotizacion; the else branch
                // answers it.
                if (int.TryParse(idCot, out id))
                {
                    respuesta = docs.f_str_obtenerCotizacion(id);
                    objPeticiones.s_marcarRespuestaPeticion(idPeticion, true, enu_respuesta.exitoso.ToString() + "|" + respuesta);
                }
                else
                {
                    var idError = idCot + " no es un valor de id_cot válido";
                    respuesta = objMisc.f_job_armarRespuesta(enu_tipoRespuestaWS.datoNoExistente.ToString(), idError, 0).ToString();
                    objPeticiones.s_marcarRespuestaPeticion(idPeticion, false, enu_respuesta.error.ToString() + "|" + idError + "|");
                }
            }
            catch (Exception ex)
            {
                respuesta = objMisc.f_job_armarRespuesta(null, ex.Message, 0).ToString();
                objPeticiones.s_marcarRespuestaPeticion(idPeticion, false, enu_respuesta.error.ToString() + "|" + ex.Message + "|" + ex.StackTrace);
            }
            return JObject.Parse(respuesta);
        }

        /// <summary>
        /// Adds BearerAuthFilter on top of the class-level Authorize. idOt is bound as an int by
        /// Web API, so no TryParse is done here.
        /// </summary>
        [HttpGet]
        [BearerAuthFilter]
        [Route("listarRepuestos/{idOt}")]
        public JArray f_arr_listarRepuestos(int idOt)
        {
            string respuesta = "";
            IUtilizacionServicios objPeticiones = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string url = HttpContext.Current.Request.Url.AbsoluteUri;
            // Declared with the concrete Usuario type rather than IUsuario, but the same three
            // user accessors are used.
            Usuario objUsuario = new Usuario();
            int idUsuario = objUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS objMisc = new MiscelaneaWS();
            // This entry is registered with the tag "equipos", the name "f_arr_listarEquipos" and
            // an empty payload, so it must be looked up by those values rather than by this
            // action's name.
            int idPeticion = objPeticiones.f_int_registrarPeticion(idUsuario, "[" + objMisc.GetUserIP() + "] [" + url + "]", "equipos", "f_arr_listarEquipos", "");
            try
            {
                IDocumentos docs = new Documentos(idUsuario, objUsuario.f_str_obtenerEid(), objUsuario.f_str_obtenerUid());
                respuesta = docs.f_str_listarRepuestos(idOt);
                objPeticiones.s_marcarRespuestaPeticion(idPeticion, true, enu_respuesta.exitoso.ToString() + "|" + respuesta, false);
               
            }
            catch (Exception ex)
            {
                // The entry is marked before returning, because the return inside the catch skips
                // the parse at the end.
                objPeticiones.s_marcarRespuestaPeticion(idPeticion, false, enu_respuesta.error.ToString() + "|" + ex.Message + "|" + ex.StackTrace, false);
                // The error array is returned directly as a JArray without going through a string.
                return MiscelaneaWS.f_jar_armarRespuestaError(ex.Message);
            }
            return JArray.Parse(respuesta);            
        }
        #endregion
    }
}
