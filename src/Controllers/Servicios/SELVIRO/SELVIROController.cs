using Controllers.Miscelanea;
using Controllers.Seguridad;
using IUsuario = Controllers.Seguridad.IUsuario;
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
    /// <summary>
    /// Controlador de servicios del usuario tipo SELVIRO
    /// </summary>
    [Authorize]
    [RoutePrefix("api/cli/selviro")]
    public class SELVIROController : ApiController
    {
        /// <summary>
        /// Servicio que permite adicionar Causas para la EID que hace la petición
        /// </summary>
        /// <returns>JObject => {
        ///         -En caso de todo bien retorna un {"1" : "xx"} donde 1 y xx son la clave y valor de la causa creada;
        ///         -En caso de error o schema de request incompleta retorna un codigo {"x" : "Mensaje -> estado|Mensaje"   => x: código mensaje, estado: '[error|schema|ok|Exception|Enviado|Tarea]'};
        /// }</returns>
        [HttpPost]
        [Route("causas")]
        public async Task<JObject> f_str_crearCausas()
        {
            // The raw body is read before anything else so it can be logged with the request.
            var _l_str_request = await Request.Content.ReadAsStringAsync();

            var l_util = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            var l_url = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario l_us = new Usuario();
            var l_idUsuario = l_us.f_int_obtenerIdUsuario();
            var l_id = 0;

            IMiscelaneaWS l_misc = new MiscelaneaWS();
            // The request is logged before processing, so a record exists even if processing
            // throws.
            l_id =
                l_util.f_int_registrarPeticion(l_idUsuario,
                    "[" + l_misc.GetUserIP() + "] [" + l_url + "]",
                    "gen", "f_str_crearCausas-selviro", _l_str_request);

            string l_str_result = "{}";
            try
            {
                // The business object is built per request from the authenticated user's eid and
                // uid, so data goes to that user's entity.
                ISIAB l_selviro = new SELVIRO(l_idUsuario, l_us.f_str_obtenerEid(), l_us.f_str_obtenerUid());
                l_str_result = l_selviro.f_str_crearCausas(_l_str_request);
                l_util.s_marcarRespuestaPeticion(l_id, true, respuesta.ok.ToString() + "|" + l_str_result);
            }
            catch (Exception ex)
            {
                // Exceptions are returned to the client as a normal JSON response rather than as
                // an HTTP error.
                l_str_result = l_misc.f_job_armarRespuesta(null, ex.Message, 0).ToString();
                // The log stores the stack trace; the client only receives the message.
                l_util.s_marcarRespuestaPeticion(l_id, false, respuesta.Exception.ToString() + "|" + ex.Message + "|" + ex.StackTrace);
            }

            // The result is reparsed because the business layer returns JSON text.
            return JObject.Parse(l_str_result);
        }
        /// <summary>
        /// Servicio que permite asociar los servicios a las cusas correspondientes
        /// </summary>
        /// <returns>JObject => {
        ///         -En caso de todo bien retorna un {"1" : "xx"} donde 1 y xx son la clave y valor del servicio creado;
        ///         -En caso de error o schema de request incompleta retorna un codigo {"x" : "Mensaje -> estado|Mensaje"   => x: código mensaje, estado: '[error|schema|ok|Exception|Enviado|Tarea]'};
        /// }</returns>
        [HttpPost]
        [Route("servicios")]
        public async Task<JObject> f_str_crearServicios()
        {
            // Same flow as cause creation: read body, log, process, mark outcome.
            var _l_str_request = await Request.Content.ReadAsStringAsync();

            var l_util = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            var l_url = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario l_us = new Usuario();
            var l_idUsuario = l_us.f_int_obtenerIdUsuario();
            var l_id = 0;

            IMiscelaneaWS l_misc = new MiscelaneaWS();
            l_id =
                l_util.f_int_registrarPeticion(l_idUsuario,
                    "[" + l_misc.GetUserIP() + "] [" + l_url + "]",
                    "gen", "f_str_crearServicios-selviro", _l_str_request);

            string l_str_result;
            try
            {
                ISIAB l_selviro = new SELVIRO(l_idUsuario, l_us.f_str_obtenerEid(), l_us.f_str_obtenerUid());
                l_str_result = l_selviro.f_str_crearServicios(_l_str_request);
                l_util.s_marcarRespuestaPeticion(l_id, true, respuesta.ok.ToString() + "|" + l_str_result);
            }
            catch (Exception ex)
            {
                // Failures are reported in the same response shape as business errors.
                l_str_result = l_misc.f_job_armarRespuesta(null, ex.Message, 0).ToString();
                l_util.s_marcarRespuestaPeticion(l_id, false, respuesta.Exception.ToString() + "|" + ex.Message + "|" + ex.StackTrace);
            }

            return JObject.Parse(l_str_result);
        }
    }
}
