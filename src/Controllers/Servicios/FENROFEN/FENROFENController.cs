/*
 * Exposes GET api/cli/fenrofen/otsMensuales for authorized callers. Each request is logged in the
 * service-usage log with the caller's IP and URL. The controller then builds FENROFEN from the
 * current user's id, eid and uid, runs the monthly OT generation, marks the logged request as ok
 * or error, and returns the JSON text as a JObject.
 */
using samcore;
using System;
using System.Web;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using Controllers.Seguridad;
using IUsuario = Controllers.Seguridad.IUsuario;
using Controllers.Miscelanea;

namespace Controllers.Servicios.FENROFEN
{
    [Authorize]
    [BasicAuthFilter]
    [RoutePrefix("api/cli/fenrofen")]
    public class FENROFENController : ApiController
    {
        /// <summary>
        /// Metodo que genera las OTs de mantenimiento de los contratos del mes
        /// </summary>
        /// <returns>{"estado":"ok|mensaje", "descripcion":"mensaje"}</returns>
        [HttpGet]
        [Route("otsMensuales")]
        public JObject f_str_generarOTsMensuales()
        {
            IUtilizacionServicios objUtilizacionServicio = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string t_str_rutaSolicitada = HttpContext.Current.Request.Url.AbsoluteUri;

            IUsuario t_usuario = new Usuario();
            int t_int_idUsuario = t_usuario.f_int_obtenerIdUsuario();

            IMiscelaneaWS t_miscelanea = new MiscelaneaWS();
            int t_int_utilizacionServicios =objUtilizacionServicio.f_int_registrarPeticion(t_int_idUsuario, "[" + t_miscelanea.GetUserIP() + "] [" + t_str_rutaSolicitada + "]", "cli-fenrofen", nameof(f_str_generarOTsMensuales), string.Empty);

            string t_str_respuesta;

            try
            {
                ISEMGER objFENROFEN = new FENROFEN(t_int_idUsuario,t_usuario.f_str_obtenerEid(), t_usuario.f_str_obtenerUid());
                t_str_respuesta = objFENROFEN.f_str_generarOTsMensuales();
                // The request is marked ok whenever the call returns, even if the response message
                // lists errors for some pairs.
                objUtilizacionServicio.s_marcarRespuestaPeticion(t_int_utilizacionServicios, true, respuesta.ok + "|" + t_str_respuesta);
            }
            catch (Exception e)
            {
                // Exceptions thrown before or during generation become a JSON response carrying
                // the exception message.
                t_str_respuesta = t_miscelanea.f_job_armarRespuesta(null, e.Message, 0).ToString();
                objUtilizacionServicio.s_marcarRespuestaPeticion(t_int_utilizacionServicios, false, respuesta.error + "|" + e.Message + "|" + e.StackTrace);
            }

            // Both paths leave valid JSON text, so this Parse receives the same format either way.
            return JObject.Parse(t_str_respuesta);
        }
    }
}//end of namespace Controllers.Servicios.FENROFEN
