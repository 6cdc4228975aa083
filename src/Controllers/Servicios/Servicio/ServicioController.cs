/*
 * Serves start-checklist reads and saves and a list of all checklists under api/servicio. The
 * constructor resolves the caller's id, eid and uid once and builds a Servicio bound to them. Each
 * action registers the call with the usage service under module "servicios", calls Servicio, then
 * marks the registration as a success or a failure. The first two actions return parsed JSON, so
 * the success and error texts must be an array and an object respectively. The third returns
 * through Ok.
 */
using Controllers.Miscelanea;
using Controllers.Seguridad;
using IUsuario = Controllers.Seguridad.IUsuario;
using Newtonsoft.Json.Linq;
using samcore;
using System;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Results;

namespace Controllers.Servicios.Servicio
{
    [Authorize]
    [RoutePrefix("api/servicio")]
    public class ServicioController : ApiController
    {
        private readonly IMiscelaneaWS a_miscelanea;
        private readonly IServicio a_servicio;
        private readonly IUtilizacionServicios a_utilizacion;
        private readonly int a_int_idUsuario;
        private readonly string a_str_eid;
        private readonly string a_str_uid;

        public ServicioController()
        {
            a_miscelanea = new MiscelaneaWS();
            IUsuario usuario = new Usuario();
            a_int_idUsuario = usuario.f_int_obtenerIdUsuario();
            a_str_eid = usuario.f_str_obtenerEid();
            a_str_uid = usuario.f_str_obtenerUid();

            // The Servicio is created here, so every action in this request uses the same caller
            // identity.
            a_servicio = new Servicio(a_int_idUsuario, a_str_eid, a_str_uid);
            a_utilizacion = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
        }

        [HttpGet]
        [Route("checklist/inicio/obtener")]
        public JArray f_job_obtenerChecklistInicio()
        {
            var url = HttpContext.Current.Request.Url.AbsoluteUri;
            string resultado;

            var id = a_utilizacion.f_int_registrarPeticion(a_int_idUsuario, "[" + a_miscelanea.GetUserIP() + "] [" + url + "]", "servicios", "f_job_obtenerChecklistInicio", string.Empty);
            try
            {
                resultado = a_servicio.f_str_obtenerChecklistInicio();
                a_utilizacion.s_marcarRespuestaPeticion(id, true, $"{respuesta.exitoso}|{resultado}");
            }
            catch (Exception ex)
            {
                // Square brackets turn the single error object into array text, so JArray.Parse
                // accepts the failure path too.
                resultado = $"[{a_miscelanea.f_job_armarRespuesta(null, ex.Message, 0)}]";
                a_utilizacion.s_marcarRespuestaPeticion(id, false, $"{respuesta.error}|{ex.Message}|{ex.StackTrace}");
            }

            return JArray.Parse(resultado);
        }


        [HttpPost]
        [Route("checklist/inicio/guardar")]
        public async Task<JObject> f_job_guardarChecklistInicio()
        {
            var url = HttpContext.Current.Request.Url.AbsoluteUri;
            var request = await Request.Content.ReadAsStringAsync();
            string resultado;

            var id = a_utilizacion.f_int_registrarPeticion(a_int_idUsuario, "[" + a_miscelanea.GetUserIP() + "] [" + url + "]", "servicios", "f_job_guardarChecklistInicio", request);
            try
            {
                // A failed save surfaces as an exception whose message begins with "error|". That
                // message is passed on to f_job_armarRespuesta below.
                resultado = a_servicio.f_str_guardarChecklistInicio(request);
                a_utilizacion.s_marcarRespuestaPeticion(id, true, $"{respuesta.exitoso}|{resultado}");
            }
            catch (Exception ex)
            {
                resultado = a_miscelanea.f_job_armarRespuesta(null, ex.Message, 0).ToString();
                a_utilizacion.s_marcarRespuestaPeticion(id, false, $"{respuesta.error}|{ex.Message}|{ex.StackTrace}");
            }

            return JObject.Parse(resultado);
        }

        [HttpGet]
        [Route("checklist/obtenerTodos")]
        public IHttpActionResult f_obtenerChecklists()
        {
            var url = HttpContext.Current.Request.Url.AbsoluteUri;

            // Takes the client IP from the static MiscelaneaWS.f_str_getUserIP instead of the
            // instance GetUserIP that the other actions use.
            var id = a_utilizacion.f_int_registrarPeticion(a_int_idUsuario, "[" + MiscelaneaWS.f_str_getUserIP() + "] [" + url + "]", "servicios", "f_obtenerChecklists", string.Empty);

            try
            {
                var resultado = a_servicio.f_jar_obtenerChecklists();
                a_utilizacion.s_marcarRespuestaPeticion(id, true, $"{respuesta.exitoso}|{resultado.ToString()}");
                // Returns the JArray itself through Ok, while a failure is also sent as a 200 with
                // the error body from f_job_armarRespuestaError.
                return Ok(resultado);
            }
            catch (Exception ex)
            {
                a_utilizacion.s_marcarRespuestaPeticion(id, false, $"{respuesta.error}|{ex.Message}|{ex.StackTrace}");
                return Ok(MiscelaneaWS.f_job_armarRespuestaError(ex.Message));
            }
        }
    }
}
