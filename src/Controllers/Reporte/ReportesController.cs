/*
 * Serves two report endpoints. Each reads the raw request body, logs the call with the caller's IP
 * and URL through the usage service, and delegates to an indicator object built from the caller's
 * eid and user id. Success marks the log entry ok. Any exception is logged with its full text and
 * turned into an error JSON from f_job_armarRespuesta, so both endpoints still return a normal
 * response instead of an error status.
 */
using samcore;
using samcore.Utilitario.Reportes;
using System;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;

namespace Controllers.Reporte
{
    [AuthorizeAttribute]
    [RoutePrefix("api/rep")]
    public class ReportesController : ApiController
    {
        /// <summary>
        /// Lists the available indicators; the request body is read only so it can be logged. On
        /// error, the single error object is wrapped in brackets so the method still returns a
        /// one-element JSON array.
        /// </summary>
        [HttpPost, Route("obtenerIndicadores")]
        public async Task<Newtonsoft.Json.Linq.JArray> f_jar_obtenerIndicadores()
        {
            string str_arg = await Request.Content.ReadAsStringAsync();
            IUtilizacionServicios obj_utilizacion = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string str_url = HttpContext.Current.Request.Url.AbsoluteUri;

            Controllers.Seguridad.IUsuario obj_usuario = new Controllers.Seguridad.Usuario();
            int int_idUsuario = obj_usuario.f_int_obtenerIdUsuario();
            int int_idUtilizacionServicio = 0;
            string str_error = "";

            IIndicador obj_reportes = FabricaReportes.f_obj_obtenerReportes(obj_usuario.f_str_obtenerEid(), int_idUsuario);
            Controllers.Miscelanea.IMiscelaneaWS obj_miscelaneaSL = new Controllers.Miscelanea.MiscelaneaWS();

            int_idUtilizacionServicio = obj_utilizacion.f_int_registrarPeticion(int_idUsuario, "[" + obj_miscelaneaSL.GetUserIP() + "] [" + str_url + "]", "rep", "f_str_obtenerReporte", str_arg);

            Newtonsoft.Json.Linq.JArray jar_arg;
            try
            {
                jar_arg = obj_reportes.f_jar_obtenerListadoIndicadores();
                obj_utilizacion.s_marcarRespuestaPeticion(int_idUtilizacionServicio, true, respuesta.ok.ToString() + "|" + int_idUtilizacionServicio.ToString() + " | " + str_error, false);
            }
            catch (Exception e)
            {
                str_error = (obj_miscelaneaSL.f_job_armarRespuesta(null, e.Message, 0)).ToString();
                obj_utilizacion.s_marcarRespuestaPeticion(int_idUtilizacionServicio, false, respuesta.error.ToString() + "|" + e.ToString());
                jar_arg = Newtonsoft.Json.Linq.JArray.Parse("[" + str_error + "]");
            }

            return jar_arg;
        }

        /// <summary>
        /// Runs one indicator, so the whole body must be a JSON object. It is parsed inside the
        /// try, so a malformed body goes through the error path and becomes an error response
        /// instead of an unhandled exception.
        /// </summary>
        [HttpPost, Route("ejecutarIndicadores")]
        public async Task<Newtonsoft.Json.Linq.JObject> f_jar_ejecutarIndicadores()
        {
            string str_arg = await Request.Content.ReadAsStringAsync();
            IUtilizacionServicios obj_utilizacion = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string str_url = HttpContext.Current.Request.Url.AbsoluteUri;

            Controllers.Seguridad.IUsuario obj_usuario = new Controllers.Seguridad.Usuario();
            int int_idUsuario = obj_usuario.f_int_obtenerIdUsuario();
            int int_idUtilizacionServicio = 0;
            string str_error = "";

            IIndicador obj_reportes = FabricaReportes.f_obj_obtenerReportes(obj_usuario.f_str_obtenerEid(), int_idUsuario);
            Controllers.Miscelanea.IMiscelaneaWS obj_miscelaneaSL = new Controllers.Miscelanea.MiscelaneaWS();

            int_idUtilizacionServicio = obj_utilizacion.f_int_registrarPeticion(int_idUsuario, "[" + obj_miscelaneaSL.GetUserIP() + "] [" + str_url + "]", "rep", "f_jar_ejecutarIndicadores", str_arg);

            Newtonsoft.Json.Linq.JObject jar_arg;
            try
            {
                jar_arg = obj_reportes.f_jar_ejecutarIndicador(Newtonsoft.Json.Linq.JObject.Parse(str_arg));
                obj_utilizacion.s_marcarRespuestaPeticion(int_idUtilizacionServicio, true, respuesta.ok.ToString() + "|" + int_idUtilizacionServicio.ToString() + " | " + str_error, false);
            }
            catch (Exception e)
            {
                str_error = (obj_miscelaneaSL.f_job_armarRespuesta(null, e.Message, 0)).ToString();
                obj_utilizacion.s_marcarRespuestaPeticion(int_idUtilizacionServicio, false, respuesta.error.ToString() + "|" + e.ToString());
                // Here the error object is returned unwrapped, matching the JObject return type.
                jar_arg = Newtonsoft.Json.Linq.JObject.Parse(str_error);
            }

            return jar_arg;
        }
    }
}
