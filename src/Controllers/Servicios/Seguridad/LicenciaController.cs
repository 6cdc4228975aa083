/*
 * Serves a single authorized PATCH route, api/lic/activar, that activates a licence from a bound
 * request. The request is first registered with the usage service. The work then goes to the
 * licence API, and the registration is marked as a success or a failure. Either way the caller
 * gets an Ok response.
 */
using Controllers.Miscelanea;
using Controllers.Seguridad;
using Newtonsoft.Json;
using BRIVINEX.Models.Request;
using samcore;
using System;
using System.Web;
using System.Web.Http;

namespace Controllers.Servicios.Seguridad
{
    [Authorize]
    [RoutePrefix("api/lic")]
    public class LicenciaController : ApiController
    {
        private readonly IUtilizacionServicios a_utilizacion;
        private readonly int a_int_idUsuario;
        private readonly IMiscelaneaWS a_miscelanea;
        private readonly ILicenciaApi a_licencia;

        public LicenciaController()
        {
            a_utilizacion = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            a_licencia = new LicenciaAPI();
            a_miscelanea = new MiscelaneaWS();
        }

        [HttpPatch]
        [Route("activar")]
        public IHttpActionResult f_activarLicencia([FromBody] ActivarLicenciaRequest request)
        {
            var url = HttpContext.Current.Request.Url.AbsoluteUri;
            // Registers the call before doing the work, tagged with the caller IP and full URL,
            // module "seg" and the serialized request. The returned id is what the success and
            // failure marks below refer to.
            var id = a_utilizacion.f_int_registrarPeticion(a_int_idUsuario, "[" + a_miscelanea.GetUserIP() + "] [" + url + "]", "seg", "f_activarLicencia", JsonConvert.SerializeObject(request));

            try
            {
                var resultado = a_licencia.f_job_activarLicencia(request);
                a_utilizacion.s_marcarRespuestaPeticion(id, true, $"{respuesta.exitoso}|{resultado}");
                return Ok(resultado);
            }
            catch (Exception ex)
            {
                // The failure mark keeps the message and the stack trace, but the client still
                // gets a 200 response whose body comes from f_job_armarRespuestaError.
                a_utilizacion.s_marcarRespuestaPeticion(id, false, $"{respuesta.error}|{ex.Message}|{ex.StackTrace}");
                return Ok(MiscelaneaWS.f_job_armarRespuestaError(ex.Message));
            }
        }
    }
}
