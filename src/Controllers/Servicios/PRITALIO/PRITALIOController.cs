/*
 * Exposes POST api/cli/pritalio/llamada for authorized callers. The raw body is read, then logged
 * in the service-usage log together with the caller's IP and URL. The body is then passed to
 * PRITALIO under the current user's id, eid and uid. The logged request is marked ok or error, and
 * the JSON text is returned as a JObject.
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

namespace Controllers.Servicios.PRITALIO
{
    [Authorize]
    [BasicAuthFilter]
    [RoutePrefix("api/cli/pritalio")]
    public class PRITALIOController : ApiController
    {
        [HttpPost]
        [Route("llamada")]
        public async Task<JObject> f_str_crearSolicitudLlamada()
        {

            // The body is read first so the full request text can be stored in the usage log.
            string t_str_request = await Request.Content.ReadAsStringAsync();
            IUtilizacionServicios objUtilizacionServicio = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string t_str_rutaSolicitada = HttpContext.Current.Request.Url.AbsoluteUri;

            IUsuario t_usuario = new Usuario();
            int t_int_idUsuario = t_usuario.f_int_obtenerIdUsuario();

            IMiscelaneaWS t_miscelanea = new MiscelaneaWS();
            int t_int_utilizacionServicios = objUtilizacionServicio.f_int_registrarPeticion(t_int_idUsuario, "[" + t_miscelanea.GetUserIP() + "] [" + t_str_rutaSolicitada + "]", "cli-pritalio", nameof(f_str_crearSolicitudLlamada), t_str_request);

            string t_str_respuesta;

            try
            {
                IPRITALIO objPRITALIO = new PRITALIO(t_int_idUsuario, t_usuario.f_str_obtenerEid(), t_usuario.f_str_obtenerUid());
                t_str_respuesta = objPRITALIO.f_str_crearSolicitudLlamada(t_str_request);
                // The request is marked ok whenever processing returns, even if some call records
                // have error entries.
                objUtilizacionServicio.s_marcarRespuestaPeticion(t_int_utilizacionServicios, true, respuesta.ok + "|" + t_str_respuesta);
            }
            catch (Exception e)
            {
                // Exceptions that escape PRITALIO, such as invalid JSON or a missing SOL subtype,
                // become a JSON error response built from the message.
                t_str_respuesta = t_miscelanea.f_job_armarRespuesta(null, e.Message, 0).ToString();
                objUtilizacionServicio.s_marcarRespuestaPeticion(t_int_utilizacionServicios, false, respuesta.error + "|" + e.Message + "|" + e.StackTrace);
            }

            return JObject.Parse(t_str_respuesta);
        }
    }
}
