/*
 * Exposes user endpoints under api/seg: create and update take the raw body as text, two
 * password-change routes take a bound request behind Basic or Bearer filters, and a permissions
 * route takes no input. Each action registers the call with the usage service, runs the Usuario
 * operation, then marks that registration as a success with the result or as a failure with the
 * message and stack trace. The id returned by the registration links the outcome to the call, so
 * that order must hold.
 */
using Controllers.Miscelanea;
using Controllers.Seguridad;
using IUsuario = Controllers.Seguridad.IUsuario;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BRIVINEX.Models.Request;
using samcore;
using System;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;

namespace Controllers.Servicios.Seguridad
{
    [Authorize]
    [RoutePrefix("api/seg")]
    public class UsuarioController : ApiController
    {
        private readonly IUsuario a_usuario;
        private readonly IUtilizacionServicios a_utilizacion;
        private readonly IMiscelaneaWS a_miscelanea;
        private readonly int a_int_idUsuario;

        public UsuarioController()
        {
            a_utilizacion = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            a_usuario = new Usuario();
            // The caller's id is read once here and reused by every action for the usage log. Web
            // API builds a controller for each request.
            a_int_idUsuario = a_usuario.f_int_obtenerIdUsuario();
            a_miscelanea = new MiscelaneaWS();
        }

        [HttpPost]
        [Route("usuario")]
        public async Task<JArray> f_str_crearUsuario()
        {
            var request = await Request.Content.ReadAsStringAsync();
            var url = HttpContext.Current.Request.Url.AbsoluteUri;
            string resultado;

            var id = a_utilizacion.f_int_registrarPeticion(a_int_idUsuario, "[" + a_miscelanea.GetUserIP() + "] [" + url + "]", "seg", "f_str_crearUsuario", request);
            try
            {
                resultado = a_usuario.f_str_crearUsuario(request);
                a_utilizacion.s_marcarRespuestaPeticion(id, true, $"{respuesta.exitoso}|{resultado}");
            }
            catch (Exception ex)
            {
                // The error object is wrapped in square brackets, so {…} becomes [{…}] and the
                // failure path also yields array text that JArray.Parse accepts.
                resultado = $"[{new MiscelaneaWS().f_job_armarRespuesta(null, ex.Message, 0)}]";
                a_utilizacion.s_marcarRespuestaPeticion(id, false, $"{respuesta.error}|{ex.Message}|{ex.StackTrace}");
            }

            return JArray.Parse(resultado);
        }


        [HttpPut]
        [Route("usuario")]
        public async Task<JArray> f_str_actualizarUsuario()
        {
            var request = await Request.Content.ReadAsStringAsync();
            var url = HttpContext.Current.Request.Url.AbsoluteUri;
            string resultado;

            var id = a_utilizacion.f_int_registrarPeticion(a_int_idUsuario, "[" + a_miscelanea.GetUserIP() + "] [" + url + "]", "seg", "f_str_actualizarUsuario", request);
            try
            {
                resultado = a_usuario.f_str_actualizarUsuario(request);
                a_utilizacion.s_marcarRespuestaPeticion(id, true, $"{respuesta.exitoso}|{resultado}");
            }
            catch (Exception ex)
            {
                resultado = $"[{new MiscelaneaWS().f_job_armarRespuesta(null, ex.Message, 0)}]";
                a_utilizacion.s_marcarRespuestaPeticion(id, false, $"{respuesta.error}|{ex.Message}|{ex.StackTrace}");
            }

            return JArray.Parse(resultado);
        }

        [HttpPatch]
        [Route("cambiarClave")]
        [BasicAuthFilter]
        public IHttpActionResult f_cambiarClave([FromBody] CambiarClaveRequest request)
        {
            var url = HttpContext.Current.Request.Url.AbsoluteUri;
            // Logs an empty string where other actions log the body, so the password-change
            // request is not written to the usage log.
            var id = a_utilizacion.f_int_registrarPeticion(a_int_idUsuario, "[" + a_miscelanea.GetUserIP() + "] [" + url + "]", "seg", "f_cambiarClave", string.Empty);

            try
            {
                var resultado = a_usuario.f_job_cambiarClave(request);
                a_utilizacion.s_marcarRespuestaPeticion(id, true, $"{respuesta.exitoso}|{resultado}");
                return Ok(resultado);
            }
            catch (Exception ex)
            {
                a_utilizacion.s_marcarRespuestaPeticion(id, false, $"{respuesta.error}|{ex.Message}|{ex.StackTrace}");
                // Both outcomes answer with Ok, so a failure reaches the client as a 200 whose
                // body comes from f_job_armarRespuestaError.
                return Ok(MiscelaneaWS.f_job_armarRespuestaError(ex.Message));
            }
        }

        [HttpPatch]
        [Route("cambiarClave/Bearer")]
        [BearerAuthFilter]
        public IHttpActionResult f_Bearer_cambiarClave([FromBody] CambiarClaveRequest request)
        {
            var url = HttpContext.Current.Request.Url.AbsoluteUri;
            var id = a_utilizacion.f_int_registrarPeticion(a_int_idUsuario, "[" + a_miscelanea.GetUserIP() + "] [" + url + "]", "seg", "f_cambiarClave", string.Empty);

            try
            {
                var resultado = a_usuario.f_job_cambiarClave(request);
                a_utilizacion.s_marcarRespuestaPeticion(id, true, $"{respuesta.exitoso}|{resultado}");
                return Ok(resultado);
            }
            catch (Exception ex)
            {
                a_utilizacion.s_marcarRespuestaPeticion(id, false, $"{respuesta.error}|{ex.Message}|{ex.StackTrace}");
                return Ok(MiscelaneaWS.f_job_armarRespuestaError(ex.Message));
            }
        }

        [HttpGet]
        [Route("obtenerPermisos")]
        public IHttpActionResult f_obtenerPermisos()
        {
            var url = HttpContext.Current.Request.Url.AbsoluteUri;
            // Takes no input, so an empty string is logged as the request body.
            var id = a_utilizacion.f_int_registrarPeticion(a_int_idUsuario, "[" + a_miscelanea.GetUserIP() + "] [" + url + "]", "seg", "f_obtenerPermisos", string.Empty);

            try
            {
                var resultado = a_usuario.f_job_obtenerPermisos();
                a_utilizacion.s_marcarRespuestaPeticion(id, true, $"{respuesta.exitoso}|{resultado}");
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
