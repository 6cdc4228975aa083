/*
 * Exposes call-entry assistance operations as authenticated Web API routes, each a thin wrapper
 * that forwards route values or the raw request body to the IngresoCall object and returns its
 * JSON text parsed into a JObject or JArray. The constructor reads the current user's numeric id
 * and two identity strings once, hands them to IngresoCall, and gets the usage-logging service
 * from the shared factory. Each action follows the same order: capture the absolute URL, open a
 * usage record with caller IP, URL and a payload, run one domain call, then close that record as
 * good or bad. Exceptions from the domain call are caught and turned into a JSON error body, so
 * they reach the client as ordinary responses.
 */
using Controllers.Miscelanea;
using Controllers.Seguridad;
using Controllers.Servicios.Asisb;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using static samcore.FabricaUtilizacionServicios;

namespace Controllers.Servicios.AsistenciaWelvelio
{
    /// <summary>
    /// All routes below are relative to this prefix, and Authorize makes Web API reject
    /// unauthenticated callers before any action body runs.
    /// </summary>
    [System.Web.Http.RoutePrefix("api/cli/ingresoCall")]
    [Authorize]
    public class IngresoCallController : ApiController
    {
        /// <summary>
        /// Supplies the caller IP for every log description and builds the JObject error payload
        /// used in most catch blocks.
        /// </summary>
        private readonly IMiscelaneaWS a_miscelanea;
        /// <summary>
        /// Does the real work; each action delegates to exactly one of its methods and returns what
        /// it produces.
        /// </summary>
        private readonly IIngresoCall a_ingresoCall;
        /// <summary>
        /// Usage log: a request opens a record with f_int_registrarPeticion and closes it with
        /// s_marcarRespuestaPeticion, using the id the first call returns.
        /// </summary>
        private readonly samcore.IUtilizacionServicios a_utilizacion;
        /// <summary>
        /// Numeric user id, written into every usage record and also handed to IngresoCall.
        /// </summary>
        private readonly int a_int_idUsuario;
        /// <summary>
        /// Identity strings read from Usuario; this class uses them only to build IngresoCall.
        /// </summary>
        private readonly string a_str_eid, a_str_uid;
        /// <summary>
        /// Builds all collaborators up front, so every field is fixed for the lifetime of the
        /// instance; Web API normally creates one controller per request, which ties these user
        /// values to the request being served.
        /// </summary>
        public IngresoCallController()
        {
            a_miscelanea = new MiscelaneaWS();
            IUsuario usuario = new Usuario();
            // The three identity values must be read before IngresoCall is built, because it
            // receives them at construction and is never rebuilt.
            a_int_idUsuario = usuario.f_int_obtenerIdUsuario();
            a_str_eid = usuario.f_str_obtenerEid();
            a_str_uid = usuario.f_str_obtenerUid();
            a_ingresoCall = new IngresoCall(a_int_idUsuario, a_str_eid, a_str_uid);
            // Comes from the statically imported factory method, so the controller holds only the
            // returned service, not a factory.
            a_utilizacion = f_obtenerUtilizacionServicios();
        }

        /// <summary>
        /// GET user takes no route or body input, so the logged payload is an empty string; the
        /// register, try, mark, parse steps here repeat in nearly every action below.
        /// </summary>
        [System.Web.Http.Route("user")]
        [HttpGet]
        public JObject f_str_infoUsuario()
        {
            string respuesta;
            // The full request URL, query string included, goes into the log description next to
            // the caller IP, in the form "[ip] [url]".
            string url = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;
            // The record is opened before the try so its id is available to both the success and
            // the failure branch; "ort" and "ingresoCallAsistencia" are fixed tags shared by every
            // action in this controller.
            int idRegistro = a_utilizacion.f_int_registrarPeticion(a_int_idUsuario, "[" + a_miscelanea.GetUserIP() + "] [" + url + "]", "ort", "ingresoCallAsistencia", string.Empty);
            try
            {
                respuesta = a_ingresoCall.f_str_infoUsuario();
                // The success entry is the samcore success marker, a pipe, then the full response
                // text, e.g. "marker|{...}".
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, true, string.Format("{0}|{1}", samcore.respuesta.exitosa, respuesta));
            }
            catch (Exception ex)
            {
                // On any exception the client gets an error object built from the message only;
                // the stack trace is kept for the log entry on the next line.
                respuesta = a_miscelanea.f_job_armarRespuesta(null, ex.Message).ToString();
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, false, string.Format("{0}|{1}|{2}", samcore.respuesta.mala, ex.Message, ex.StackTrace));
            }
            // Parsing runs outside the try, so the text must be a JSON object: text that is not
            // one throws from this line, after the record has already been closed.
            return JObject.Parse(respuesta);
        }

        /// <summary>
        /// POST busEquipos forwards the raw body as a string; this controller never inspects its
        /// contents.
        /// </summary>
        [System.Web.Http.Route("busEquipos")]
        [HttpPost]
        public async Task<JObject> f_str_buscarEquipo()
        {
            // The body is read before the record is opened so the full request text is stored as
            // the log payload; an empty body is logged and forwarded as an empty string.
            string respuesta, body = await Request.Content.ReadAsStringAsync();
            string url = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;
            int idRegistro = a_utilizacion.f_int_registrarPeticion(a_int_idUsuario, "[" + a_miscelanea.GetUserIP() + "] [" + url + "]", "ort", "ingresoCallAsistencia", body);
            try
            {
                respuesta = a_ingresoCall.f_str_buscarEquipo(body);
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, true, string.Format("{0}|{1}", samcore.respuesta.exitosa, respuesta));
            }
            catch (Exception ex) {
                respuesta = a_miscelanea.f_job_armarRespuesta(null, ex.Message).ToString();
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, false, string.Format("{0}|{1}|{2}", samcore.respuesta.mala, ex.Message, ex.StackTrace));
            }
            return JObject.Parse(respuesta);
        }

        /// <summary>
        /// POST busOT: same body-forwarding flow as busEquipos, delegating to f_str_buscarOT.
        /// </summary>
        [System.Web.Http.Route("busOT")]
        [HttpPost]
        public async Task<JObject> f_str_buscarOT()
        {
            string respuesta, body = await Request.Content.ReadAsStringAsync();
            string url = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;
            int idRegistro = a_utilizacion.f_int_registrarPeticion(a_int_idUsuario, "[" + a_miscelanea.GetUserIP() + "] [" + url + "]", "ort", "ingresoCallAsistencia", body);
            try
            {
                respuesta = a_ingresoCall.f_str_buscarOT(body);
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, true, string.Format("{0}|{1}", samcore.respuesta.exitosa, respuesta));
            }
            catch (Exception ex)
            {
                respuesta = a_miscelanea.f_job_armarRespuesta(null, ex.Message).ToString();
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, false, string.Format("{0}|{1}|{2}", samcore.respuesta.mala, ex.Message, ex.StackTrace));
            }
            return JObject.Parse(respuesta);
        }

        /// <summary>
        /// GET cab/{id}: the id arrives as a string from the URL segment and serves both as the log
        /// payload and as the only argument.
        /// </summary>
        [System.Web.Http.Route("cab/{id}")]
        [HttpGet]
        public JObject f_str_obtenerCabeceraEquipo(string id)
        {
            string respuesta;
            string url = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;
            int idRegistro = a_utilizacion.f_int_registrarPeticion(a_int_idUsuario, "[" + a_miscelanea.GetUserIP() + "] [" + url + "]", "ort", "ingresoCallAsistencia", id);
            try
            {
                respuesta = a_ingresoCall.f_str_obtenerCabeceraEquipo(id);
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, true, string.Format("{0}|{1}", samcore.respuesta.exitosa, respuesta));
            }
            catch (Exception ex)
            {
                respuesta = a_miscelanea.f_job_armarRespuesta(null, ex.Message).ToString();
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, false, string.Format("{0}|{1}|{2}", samcore.respuesta.mala, ex.Message, ex.StackTrace));
            }
            return JObject.Parse(respuesta);
        }

        /// <summary>
        /// GET info/{id}: same single-id pattern as cab/{id}, delegating to
        /// f_str_obtenerInfoBasica.
        /// </summary>
        [System.Web.Http.Route("info/{id}")]
        [HttpGet]
        public JObject f_str_obtenerInfoBasica(string id)
        {
            string respuesta;
            string url = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;
            int idRegistro = a_utilizacion.f_int_registrarPeticion(a_int_idUsuario, "[" + a_miscelanea.GetUserIP() + "] [" + url + "]", "ort", "ingresoCallAsistencia", id);
            try
            {
                respuesta = a_ingresoCall.f_str_obtenerInfoBasica(id);
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, true, string.Format("{0}|{1}", samcore.respuesta.exitosa, respuesta));
            }
            catch (Exception ex)
            {
                respuesta = a_miscelanea.f_job_armarRespuesta(null, ex.Message).ToString();
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, false, string.Format("{0}|{1}|{2}", samcore.respuesta.mala, ex.Message, ex.StackTrace));
            }
            return JObject.Parse(respuesta);
        }

        /// <summary>
        /// GET infoc/{id}: single-id pattern, delegating to f_str_obtenerInfoComponente.
        /// </summary>
        [System.Web.Http.Route("infoc/{id}")]
        [HttpGet]
        public JObject f_str_obtenerInfoComponente(string id)
        {
            string respuesta;
            string url = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;
            int idRegistro = a_utilizacion.f_int_registrarPeticion(a_int_idUsuario, "[" + a_miscelanea.GetUserIP() + "] [" + url + "]", "ort", "ingresoCallAsistencia", id);
            try
            {
                respuesta = a_ingresoCall.f_str_obtenerInfoComponente(id);
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, true, string.Format("{0}|{1}", samcore.respuesta.exitosa, respuesta));
            }
            catch (Exception ex)
            {
                respuesta = a_miscelanea.f_job_armarRespuesta(null, ex.Message).ToString();
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, false, string.Format("{0}|{1}|{2}", samcore.respuesta.mala, ex.Message, ex.StackTrace));
            }
            return JObject.Parse(respuesta);
        }

        /// <summary>
        /// GET infopm/{id}: single-id pattern, delegating to f_str_obtenerInfoPlanMtto.
        /// </summary>
        [System.Web.Http.Route("infopm/{id}")]
        [HttpGet]
        public JObject f_str_obtenerInfoPlanMtto(string id)
        {
            string respuesta;
            string url = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;
            int idRegistro = a_utilizacion.f_int_registrarPeticion(a_int_idUsuario, "[" + a_miscelanea.GetUserIP() + "] [" + url + "]", "ort", "ingresoCallAsistencia", id);
            try
            {
                respuesta = a_ingresoCall.f_str_obtenerInfoPlanMtto(id);
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, true, string.Format("{0}|{1}", samcore.respuesta.exitosa, respuesta));
            }
            catch (Exception ex)
            {
                respuesta = a_miscelanea.f_job_armarRespuesta(null, ex.Message).ToString();
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, false, string.Format("{0}|{1}|{2}", samcore.respuesta.mala, ex.Message, ex.StackTrace));
            }
            return JObject.Parse(respuesta);
        }

        /// <summary>
        /// GET infoServ/{id}: single-id pattern, delegating to f_str_obtenerInfoServicios.
        /// </summary>
        [System.Web.Http.Route("infoServ/{id}")]
        [HttpGet]
        public JObject f_str_obtenerInfoServicios(string id)
        {
            string respuesta;
            string url = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;
            int idRegistro = a_utilizacion.f_int_registrarPeticion(a_int_idUsuario, "[" + a_miscelanea.GetUserIP() + "] [" + url + "]", "ort", "ingresoCallAsistencia", id);
            try
            {
                respuesta = a_ingresoCall.f_str_obtenerInfoServicios(id);
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, true, string.Format("{0}|{1}", samcore.respuesta.exitosa, respuesta));
            }
            catch (Exception ex)
            {
                respuesta = a_miscelanea.f_job_armarRespuesta(null, ex.Message).ToString();
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, false, string.Format("{0}|{1}|{2}", samcore.respuesta.mala, ex.Message, ex.StackTrace));
            }
            return JObject.Parse(respuesta);
        }

        /// <summary>
        /// GET infosol/{id}: single-id pattern, delegating to f_str_obtenerInfoSolicitudes.
        /// </summary>
        [System.Web.Http.Route("infosol/{id}")]
        [HttpGet]
        public JObject f_str_obtenerInfoSolicitudes(string id)
        {
            string respuesta;
            string url = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;
            int idRegistro = a_utilizacion.f_int_registrarPeticion(a_int_idUsuario, "[" + a_miscelanea.GetUserIP() + "] [" + url + "]", "ort", "ingresoCallAsistencia", id);
            try
            {
                respuesta = a_ingresoCall.f_str_obtenerInfoSolicitudes(id);
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, true, string.Format("{0}|{1}", samcore.respuesta.exitosa, respuesta));
            }
            catch (Exception ex)
            {
                respuesta = a_miscelanea.f_job_armarRespuesta(null, ex.Message).ToString();
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, false, string.Format("{0}|{1}|{2}", samcore.respuesta.mala, ex.Message, ex.StackTrace));
            }
            return JObject.Parse(respuesta);
        }

        /// <summary>
        /// GET tpserv calls the parameterless overload of f_str_obtenerTiposServicio; the next
        /// route, with one more segment, calls the overload that takes a tercero id.
        /// </summary>
        [System.Web.Http.Route("tpserv")]
        [HttpGet]
        public JObject f_str_obtenerTiposServicio()
        {
            string respuesta;
            string url = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;
            int idRegistro = a_utilizacion.f_int_registrarPeticion(a_int_idUsuario, "[" + a_miscelanea.GetUserIP() + "] [" + url + "]", "ort", "ingresoCallAsistencia", string.Empty);
            try
            {
                respuesta = a_ingresoCall.f_str_obtenerTiposServicio();
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, true, string.Format("{0}|{1}", samcore.respuesta.exitosa, respuesta));
            }
            catch (Exception ex)
            {
                respuesta = a_miscelanea.f_job_armarRespuesta(null, ex.Message).ToString();
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, false, string.Format("{0}|{1}|{2}", samcore.respuesta.mala, ex.Message, ex.StackTrace));
            }
            return JObject.Parse(respuesta);
        }

        /// <summary>
        /// The {id_tercero} segment binds to an int; unlike the other id routes the logged payload
        /// is empty, so the id appears in the record only inside the logged URL.
        /// </summary>
        [System.Web.Http.Route("tpserv/{id_tercero}")]
        [HttpGet]
        public JObject f_str_obtenerTiposServicioTer(int id_tercero)
        {
            string respuesta;
            string url = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;
            int idRegistro = a_utilizacion.f_int_registrarPeticion(a_int_idUsuario, "[" + a_miscelanea.GetUserIP() + "] [" + url + "]", "ort", "ingresoCallAsistencia", string.Empty);
            try
            {
                // Same method name as the tpserv route, but the int argument selects the other
                // overload.
                respuesta = a_ingresoCall.f_str_obtenerTiposServicio(id_tercero);
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, true, string.Format("{0}|{1}", samcore.respuesta.exitosa, respuesta));
            }
            catch (Exception ex)
            {
                respuesta = a_miscelanea.f_job_armarRespuesta(null, ex.Message).ToString();
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, false, string.Format("{0}|{1}|{2}", samcore.respuesta.mala, ex.Message, ex.StackTrace));
            }
            return JObject.Parse(respuesta);
        }

        /// <summary>
        /// GET dpto takes no input and is logged with an empty payload.
        /// </summary>
        [System.Web.Http.Route("dpto")]
        [HttpGet]
        public JObject f_str_obtenerDepartamento()
        {
            string respuesta;
            string url = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;
            int idRegistro = a_utilizacion.f_int_registrarPeticion(a_int_idUsuario, "[" + a_miscelanea.GetUserIP() + "] [" + url + "]", "ort", "ingresoCallAsistencia", string.Empty);
            try
            {
                respuesta = a_ingresoCall.f_str_obtenerDepartamento();
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, true, string.Format("{0}|{1}", samcore.respuesta.exitosa, respuesta));
            }
            catch (Exception ex)
            {
                respuesta = a_miscelanea.f_job_armarRespuesta(null, ex.Message).ToString();
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, false, string.Format("{0}|{1}|{2}", samcore.respuesta.mala, ex.Message, ex.StackTrace));
            }
            return JObject.Parse(respuesta);
        }

        /// <summary>
        /// Both segments bind as integers and are logged as one payload joined by a hyphen, e.g.
        /// idTipoServicio 3 and idTercero 15 give "3-15".
        /// </summary>
        [System.Web.Http.Route("catot/{idTipoServicio}/{idTercero}")]
        [HttpGet]
        public JObject f_str_obtenerCatalogosOT(int idTipoServicio, int idTercero)
        {
            string respuesta;
            string url = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;
            int idRegistro = a_utilizacion.f_int_registrarPeticion(a_int_idUsuario, "[" + a_miscelanea.GetUserIP() + "] [" + url + "]", "ort", "ingresoCallAsistencia", string.Format("{0}-{1}", idTipoServicio, idTercero));
            try
            {
                respuesta = a_ingresoCall.f_str_obtenerCatalogosOT(idTipoServicio, idTercero);
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, true, string.Format("{0}|{1}", samcore.respuesta.exitosa, respuesta));
            }
            catch (Exception ex)
            {
                respuesta = a_miscelanea.f_job_armarRespuesta(null, ex.Message).ToString();
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, false, string.Format("{0}|{1}|{2}", samcore.respuesta.mala, ex.Message, ex.StackTrace));
            }
            return JObject.Parse(respuesta);
        }

        /// <summary>
        /// GET catsol takes no input and is logged with an empty payload.
        /// </summary>
        [System.Web.Http.Route("catsol")]
        [HttpGet]
        public JObject f_str_obtenerCatalogosSOL()
        {
            string respuesta;
            string url = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;
            int idRegistro = a_utilizacion.f_int_registrarPeticion(a_int_idUsuario, "[" + a_miscelanea.GetUserIP() + "] [" + url + "]", "ort", "ingresoCallAsistencia", string.Empty);
            try
            {
                respuesta = a_ingresoCall.f_str_obtenerCatalogosSOL();
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, true, string.Format("{0}|{1}", samcore.respuesta.exitosa, respuesta));
            }
            catch (Exception ex)
            {
                respuesta = a_miscelanea.f_job_armarRespuesta(null, ex.Message).ToString();
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, false, string.Format("{0}|{1}|{2}", samcore.respuesta.mala, ex.Message, ex.StackTrace));
            }
            return JObject.Parse(respuesta);
        }

        /// <summary>
        /// The two segments are logged joined by a slash, e.g. id "7" and codOA "A1" give "7/A1",
        /// and both are passed to IngresoCall in the same order.
        /// </summary>
        [System.Web.Http.Route("atbot/{id}/{codOA}")]
        [HttpGet]
        public JObject f_str_obtenerAtributosOT(string id, string codOA)
        {
            string respuesta;
            string url = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;
            int idRegistro = a_utilizacion.f_int_registrarPeticion(a_int_idUsuario, "[" + a_miscelanea.GetUserIP() + "] [" + url + "]", "ort", "ingresoCallAsistencia", id +"/"+ codOA);
            try
            {
                respuesta = a_ingresoCall.f_str_obtenerAtributosOT(id, codOA);
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, true, string.Format("{0}|{1}", samcore.respuesta.exitosa, respuesta));
            }
            catch (Exception ex)
            {
                respuesta = a_miscelanea.f_job_armarRespuesta(null, ex.Message).ToString();
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, false, string.Format("{0}|{1}|{2}", samcore.respuesta.mala, ex.Message, ex.StackTrace));
            }
            return JObject.Parse(respuesta);
        }
        /// <summary>
        /// Same two-segment shape and slash-joined logging as atbot/{id}/{codOA}, delegating to
        /// f_str_obteneOpcionAtributosDpt.
        /// </summary>
        [System.Web.Http.Route("opcatb/{id}/{codOA}")]
        [HttpGet]
        public JObject f_str_obteneOpcionAtributosDpt(string id, string codOA)
        {
            string respuesta;
            string url = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;
            int idRegistro = a_utilizacion.f_int_registrarPeticion(a_int_idUsuario, "[" + a_miscelanea.GetUserIP() + "] [" + url + "]", "ort", "ingresoCallAsistencia", id + "/" + codOA);
            try
            {
                respuesta = a_ingresoCall.f_str_obteneOpcionAtributosDpt(id, codOA);
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, true, string.Format("{0}|{1}", samcore.respuesta.exitosa, respuesta));
            }
            catch (Exception ex)
            {
                respuesta = a_miscelanea.f_job_armarRespuesta(null, ex.Message).ToString();
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, false, string.Format("{0}|{1}|{2}", samcore.respuesta.mala, ex.Message, ex.StackTrace));
            }
            return JObject.Parse(respuesta);
        }

        /// <summary>
        /// GET catact takes no input and is logged with an empty payload.
        /// </summary>
        [System.Web.Http.Route("catact")]
        [HttpGet]
        public JObject f_str_obtenerActividades()
        {
            string respuesta;
            string url = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;
            int idRegistro = a_utilizacion.f_int_registrarPeticion(a_int_idUsuario, "[" + a_miscelanea.GetUserIP() + "] [" + url + "]", "ort", "ingresoCallAsistencia", string.Empty);
            try
            {
                respuesta = a_ingresoCall.f_str_obtenerActividades();
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, true, string.Format("{0}|{1}", samcore.respuesta.exitosa, respuesta));
            }
            catch (Exception ex)
            {
                respuesta = a_miscelanea.f_job_armarRespuesta(null, ex.Message).ToString();
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, false, string.Format("{0}|{1}|{2}", samcore.respuesta.mala, ex.Message, ex.StackTrace));
            }
            return JObject.Parse(respuesta);
        }

        /// <summary>
        /// GET terC takes no input and is logged with an empty payload.
        /// </summary>
        [System.Web.Http.Route("terC")]
        [HttpGet]
        public JObject f_str_obtenerClientes()
        {
            string respuesta;
            string url = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;
            int idRegistro = a_utilizacion.f_int_registrarPeticion(a_int_idUsuario, "[" + a_miscelanea.GetUserIP() + "] [" + url + "]", "ort", "ingresoCallAsistencia", string.Empty);
            try
            {
                respuesta = a_ingresoCall.f_str_obtenerClientes();
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, true, string.Format("{0}|{1}", samcore.respuesta.exitosa, respuesta));
            }
            catch (Exception ex)
            {
                respuesta = a_miscelanea.f_job_armarRespuesta(null, ex.Message).ToString();
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, false, string.Format("{0}|{1}|{2}", samcore.respuesta.mala, ex.Message, ex.StackTrace));
            }
            return JObject.Parse(respuesta);
        }

        /// <summary>
        /// GET otSELVIRO/{idOT}: the one action whose success reply is built by the controller
        /// rather than returned as-is by IngresoCall.
        /// </summary>
        [System.Web.Http.Route("otSELVIRO/{idOT}")]
        [HttpGet]
        public JObject f_str_obtenerCasoSELVIRO(string idOT)
        {
            string respuesta;
            string url = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;
            // The route's idOT string is the logged payload.
            int idRegistro = a_utilizacion.f_int_registrarPeticion(a_int_idUsuario, "[" + a_miscelanea.GetUserIP() + "] [" + url + "]", "ort", "ingresoCallAsistencia", idOT);
            try
            {
                // The success result goes through the same builder as errors, with "ok|"
                // prepended: a returned value of "42" reaches the builder as "ok|42", while a
                // failure passes only the exception message.
                respuesta = a_miscelanea.f_job_armarRespuesta(null, "ok|" + a_ingresoCall.f_str_obtenerCasoSELVIRO(idOT)).ToString();
                // The logged success text is the built object, not the raw value IngresoCall
                // returned.
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, true, string.Format("{0}|{1}", samcore.respuesta.exitosa, respuesta));
            }
            catch (Exception ex)
            {
                respuesta = a_miscelanea.f_job_armarRespuesta(null, ex.Message).ToString();
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, false, string.Format("{0}|{1}|{2}", samcore.respuesta.mala, ex.Message, ex.StackTrace));
            }
            return JObject.Parse(respuesta);
        }

        /// <summary>
        /// GET camposOt takes no input and is logged with an empty payload.
        /// </summary>
        [System.Web.Http.Route("camposOt")]
        [HttpGet]
        public JObject f_str_obtenerDetalleCamposOT()
        {
            string respuesta;
            string url = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;
            int idRegistro = a_utilizacion.f_int_registrarPeticion(a_int_idUsuario, "[" + a_miscelanea.GetUserIP() + "] [" + url + "]", "ort", "ingresoCallAsistencia", string.Empty);
            try
            {
                respuesta = a_ingresoCall.f_str_obtenerDetalleCamposOT();
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, true, string.Format("{0}|{1}", samcore.respuesta.exitosa, respuesta));
            }
            catch (Exception ex)
            {
                respuesta = a_miscelanea.f_job_armarRespuesta(null, ex.Message).ToString();
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, false, string.Format("{0}|{1}|{2}", samcore.respuesta.mala, ex.Message, ex.StackTrace));
            }
            return JObject.Parse(respuesta);
        }

        /// <summary>
        /// GET sistemasXEquipo/{id_equipo} returns IHttpActionResult instead of a parsed JSON type;
        /// the int id is not logged as payload and appears only in the logged URL.
        /// </summary>
        [System.Web.Http.Route("sistemasXEquipo/{id_equipo}")]
        [HttpGet]
        public IHttpActionResult f_jar_obtenerSistemasXEquipo(int id_equipo)
        {
            string url = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;
            int idRegistro = a_utilizacion.f_int_registrarPeticion(a_int_idUsuario, "[" + a_miscelanea.GetUserIP() + "] [" + url + "]", "ort", "ingresoCallAsistencia", string.Empty);
            try
            {
                // IngresoCall already returns a JArray here, so no parse step follows;
                // string.Format writes the array's text form into the log.
                JArray respuesta = a_ingresoCall.f_jar_obtenerSistemasXEquipo(id_equipo);
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, true, string.Format("{0}|{1}", samcore.respuesta.exitosa, respuesta));
                // Ok hands the array to Web API's configured formatter for serialization.
                return Ok(respuesta);
            }
            catch (Exception ex)
            {
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, false, string.Format("{0}|{1}|{2}", samcore.respuesta.mala, ex.Message, ex.StackTrace));
                // Failures also answer with Ok, so they arrive with a success status; the payload
                // is the error object's text, so it is serialized as a JSON string rather than as
                // an object.
                return Ok(a_miscelanea.f_job_armarRespuesta(null, ex.Message).ToString());
            }
        }

        /// <summary>
        /// POST insot returns a JArray, so both its success and its error path must produce
        /// array-shaped JSON text.
        /// </summary>
        [System.Web.Http.Route("insot")]
        [HttpPost]
        public async Task<JArray> f_str_crearOT()
        {
            string respuesta, body = await Request.Content.ReadAsStringAsync();
            string url = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;
            int idRegistro = a_utilizacion.f_int_registrarPeticion(a_int_idUsuario, "[" + a_miscelanea.GetUserIP() + "] [" + url + "]", "ort", "ingresoCallAsistencia", body);
            try
            {
                // The raw body is passed through unread; the returned text must be a JSON array
                // for the parse below.
                respuesta = a_ingresoCall.f_str_crearOT(body);
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, true, string.Format("{0}|{1}", samcore.respuesta.exitosa, respuesta));
            }
            catch (Exception ex)
            {
                // Uses the static array-shaped error builder so JArray.Parse accepts the failure
                // text; the JObject builder used by other actions would not parse as an array.
                respuesta = MiscelaneaWS.f_jar_armarRespuestaError(ex.Message).ToString();
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, false, string.Format("{0}|{1}|{2}", samcore.respuesta.mala, ex.Message, ex.StackTrace));
            }
            // Like the JObject actions, parsing sits outside the try, so text that is not a JSON
            // array throws from here.
            return JArray.Parse(respuesta);
        }

        /// <summary>
        /// POST reaot forwards the raw body to f_str_reaperturaOT and returns a JObject, using the
        /// object-shaped error builder.
        /// </summary>
        [System.Web.Http.Route("reaot")]
        [HttpPost]
        public async Task<JObject> f_str_reaperturaOT()
        {
            string respuesta, body = await Request.Content.ReadAsStringAsync();
            string url = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;
            int idRegistro = a_utilizacion.f_int_registrarPeticion(a_int_idUsuario, "[" + a_miscelanea.GetUserIP() + "] [" + url + "]", "ort", "ingresoCallAsistencia", body);
            try
            {
                respuesta = a_ingresoCall.f_str_reaperturaOT(body);
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, true, string.Format("{0}|{1}", samcore.respuesta.exitosa, respuesta));
            }
            catch (Exception ex)
            {
                respuesta = a_miscelanea.f_job_armarRespuesta(null, ex.Message).ToString();
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, false, string.Format("{0}|{1}|{2}", samcore.respuesta.mala, ex.Message, ex.StackTrace));
            }
            return JObject.Parse(respuesta);
        }

        /// <summary>
        /// POST inssol has the same array-returning shape as insot, delegating to f_str_crearSOL.
        /// </summary>
        [System.Web.Http.Route("inssol")]
        [HttpPost]
        public async Task<JArray> f_str_crearSOL()
        {
            string respuesta, body = await Request.Content.ReadAsStringAsync();
            string url = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;
            int idRegistro = a_utilizacion.f_int_registrarPeticion(a_int_idUsuario, "[" + a_miscelanea.GetUserIP() + "] [" + url + "]", "ort", "ingresoCallAsistencia", body);
            try
            {
                respuesta = a_ingresoCall.f_str_crearSOL(body);
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, true, string.Format("{0}|{1}", samcore.respuesta.exitosa, respuesta));
            }
            catch (Exception ex)
            {
                // The array-shaped error builder again, matching the JArray.Parse below.
                respuesta = MiscelaneaWS.f_jar_armarRespuestaError(ex.Message).ToString();
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, false, string.Format("{0}|{1}|{2}", samcore.respuesta.mala, ex.Message, ex.StackTrace));
            }
            return JArray.Parse(respuesta);
        }

        /// <summary>
        /// POST aprot forwards the raw body to f_str_aprobarOT and returns a JObject.
        /// </summary>
        [System.Web.Http.Route("aprot")]
        [HttpPost]
        public async Task<JObject> f_str_aprobarOT()
        {
            string respuesta, body = await Request.Content.ReadAsStringAsync();
            string url = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;
            int idRegistro = a_utilizacion.f_int_registrarPeticion(a_int_idUsuario, "[" + a_miscelanea.GetUserIP() + "] [" + url + "]", "ort", "ingresoCallAsistencia", body);
            try
            {
                respuesta = a_ingresoCall.f_str_aprobarOT(body);
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, true, string.Format("{0}|{1}", samcore.respuesta.exitosa, respuesta));
            }
            catch (Exception ex)
            {
                respuesta = a_miscelanea.f_job_armarRespuesta(null, ex.Message).ToString();
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, false, string.Format("{0}|{1}|{2}", samcore.respuesta.mala, ex.Message, ex.StackTrace));
            }
            return JObject.Parse(respuesta);
        }

        /// <summary>
        /// POST inactof/{id}: the route id, not the body, is what reaches IngresoCall.
        /// </summary>
        [System.Web.Http.Route("inactof/{id}")]
        [HttpPost]
        public async Task<JObject> f_str_inactivarEquipo(string id)
        {
            string respuesta, body = await Request.Content.ReadAsStringAsync();
            string url = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;
            // The body is read only to be stored as the log payload here; the id is recorded only
            // as part of the logged URL.
            int idRegistro = a_utilizacion.f_int_registrarPeticion(a_int_idUsuario, "[" + a_miscelanea.GetUserIP() + "] [" + url + "]", "ort", "ingresoCallAsistencia", body);
            try
            {
                // Only the string id from the route segment is passed, so whatever the body holds
                // has no effect on the call.
                respuesta = a_ingresoCall.f_str_inactivarEquipo(id);
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, true, string.Format("{0}|{1}", samcore.respuesta.exitosa, respuesta));
            }
            catch (Exception ex)
            {
                respuesta = a_miscelanea.f_job_armarRespuesta(null, ex.Message).ToString();
                a_utilizacion.s_marcarRespuestaPeticion(idRegistro, false, string.Format("{0}|{1}|{2}", samcore.respuesta.mala, ex.Message, ex.StackTrace));
            }
            return JObject.Parse(respuesta);
        }
    }
}
