/*
 * Exposes authorized HTTP POST endpoints under api/syn that pass the raw request body to a
 * synchronizer and log every call. Each action first registers the request with the usage service,
 * recording the client IP, the URL, the "syn" group, the action name and the body. It then calls
 * the synchronizer. On success it marks the logged request as done with the result. On an
 * exception it marks it as failed with the message and stack trace, and returns an error payload
 * built from the message. The user, URL, usage service and synchronizer are created once per
 * controller instance and shared by all actions.
 */
using Controllers.Clientes.Sincronizacion;
using Controllers.Miscelanea;
using Controllers.Seguridad;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using samcore;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;

namespace Controllers.Servicios.SELVIRO
{
    [Authorize]
    [BasicAuthFilter]
    [RoutePrefix("api/syn")]
    public class SincronizadorController : ApiController
    {
        #region atributos de la clase

        private readonly ISincronizador a_sincronizador;
        private readonly IUtilizacionServicios a_utilizacion;
        private readonly Usuario a_usuario;
        private readonly string a_str_url;

        #endregion

        /// <summary>
        /// Reads the URL through HttpContext.Current, so the controller can only be built during a
        /// live request. The synchronizer gets the same user id, eid and uid as a_usuario.
        /// </summary>
        public SincronizadorController()
        {
            a_usuario = new Usuario();
            a_str_url = HttpContext.Current.Request.Url.AbsoluteUri;
            a_utilizacion = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            a_sincronizador = new Sincronizador(a_usuario.m_int_idUsuario, a_usuario.m_str_eid, a_usuario.m_str_uid);
        }

        [HttpPost]
        [Route("estado")]
        public async Task<JArray> f_job_cambiarEstado()
        {
            var _l_str_request = await Request.Content.ReadAsStringAsync();

            // The request is logged before any processing, so a failure inside the synchronizer
            // can still be marked against this id.
            var l_int_idPeticion = a_utilizacion.f_int_registrarPeticion(a_usuario.m_int_idUsuario, $"[{MiscelaneaWS.f_str_getUserIP()}] [{a_str_url}]", "syn", nameof(f_job_cambiarEstado), _l_str_request);
            string l_str_result;

            try
            {
                string l_str_error;
                // The synchronizer returns error text separately through the out parameter, and it
                // is stored as the last argument of the log entry. The result must be JSON array
                // text, because it is parsed into a JArray on return.
                l_str_result = a_sincronizador.f_str_cambiarEstado(_l_str_request, out l_str_error);
                a_utilizacion.s_marcarRespuestaPeticion(l_int_idPeticion, true, $"{respuesta.ok.ToString()}|{l_str_result}", false, l_str_error);
            }
            catch (Exception ex)
            {
                // Only the exception message reaches the caller; the stack trace goes to the log
                // alone.
                l_str_result = MiscelaneaWS.f_jar_armarRespuestaError(ex.Message).ToString();
                a_utilizacion.s_marcarRespuestaPeticion(l_int_idPeticion, false, $"{respuesta.Exception.ToString()}|{ex.Message}|{ex.StackTrace}", false, string.Empty);
            }

            return JArray.Parse(l_str_result);
        }

        [HttpPost]
        [Route("sincronizar")]
        public async Task<IHttpActionResult> f_jar_sincronizar()
        {
            var _l_str_request = await Request.Content.ReadAsStringAsync();

            var l_int_idPeticion = a_utilizacion.f_int_registrarPeticion(a_usuario.m_int_idUsuario, $"[{MiscelaneaWS.f_str_getUserIP()}] [{a_str_url}]", "syn", nameof(f_jar_sincronizar), _l_str_request);
            string l_str_result;
            // Initialized before the try so that the catch can log anything the synchronizer wrote
            // through the ref parameter before it threw.
            string l_str_error = string.Empty;

            try
            {
                l_str_result = a_sincronizador.f_str_sincronizar(_l_str_request, ref l_str_error);
                a_utilizacion.s_marcarRespuestaPeticion(l_int_idPeticion, true, $"{respuesta.ok.ToString()}|{l_str_result}", false, l_str_error);
            }
            catch (Exception ex)
            {
                l_str_result = MiscelaneaWS.f_jar_armarRespuestaError(ex.Message).ToString();
                a_utilizacion.s_marcarRespuestaPeticion(l_int_idPeticion, false, $"{respuesta.Exception.ToString()}|{ex.Message}|{ex.StackTrace}", false, l_str_error);
            }

            return Ok(JArray.Parse(l_str_result));
        }

        /// <summary>
        /// Same flow as the parameterless route, but the integration point code from the URL is
        /// passed as the first argument. Both actions share a method name, so nameof logs them
        /// under the same action name.
        /// </summary>
        [HttpPost]
        [Route("sincronizar/{codigoPuntoIntegracion}")]
        public async Task<IHttpActionResult> f_jar_sincronizar(string codigoPuntoIntegracion)
        {
            var _l_str_request = await Request.Content.ReadAsStringAsync();

            var l_int_idPeticion = a_utilizacion.f_int_registrarPeticion(a_usuario.m_int_idUsuario, $"[{MiscelaneaWS.f_str_getUserIP()}] [{a_str_url}]", "syn", nameof(f_jar_sincronizar), _l_str_request);
            string l_str_result;
            string l_str_error = string.Empty;

            try
            {
                l_str_result = a_sincronizador.f_str_sincronizar(codigoPuntoIntegracion, _l_str_request, ref l_str_error);
                a_utilizacion.s_marcarRespuestaPeticion(l_int_idPeticion, true, $"{respuesta.ok.ToString()}|{l_str_result}", false, l_str_error);
            }
            catch (Exception ex)
            {
                l_str_result = MiscelaneaWS.f_jar_armarRespuestaError(ex.Message).ToString();
                a_utilizacion.s_marcarRespuestaPeticion(l_int_idPeticion, false, $"{respuesta.Exception.ToString()}|{ex.Message}|{ex.StackTrace}", false, l_str_error);
            }

            return Ok(JArray.Parse(l_str_result));
        }

        [HttpPost]
        [Route("sincronizarDocumentos")]
        public IHttpActionResult f_sincronizarDocumentos()
        {
            // No body is read, so the request is logged with an empty string.
            var l_int_idPeticion = a_utilizacion.f_int_registrarPeticion(a_usuario.m_int_idUsuario, $"[{MiscelaneaWS.f_str_getUserIP()}] [{a_str_url}]", "syn", nameof(f_sincronizarDocumentos), string.Empty);
            JObject l_job_result;

            try
            {
                l_job_result = a_sincronizador.f_job_sincronizarDocumentos();
                // Here the result is a JObject, and both log calls use the shorter overload
                // without error text.
                a_utilizacion.s_marcarRespuestaPeticion(l_int_idPeticion, true, $"{respuesta.ok}|{l_job_result}");
            }
            catch (Exception ex)
            {
                a_utilizacion.s_marcarRespuestaPeticion(l_int_idPeticion, false, $"{respuesta.Exception}|{ex.Message}|{ex.StackTrace}");
                l_job_result = MiscelaneaWS.f_job_armarRespuestaError(ex.Message);
            }

            return Ok(l_job_result);
        }
    }
}
