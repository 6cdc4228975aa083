/*
 * Serves api/gas/catalogo, which returns the expense catalogue as a JSON object. Unlike the other
 * controllers, the action builds its usage service, user and helper itself on each call. It reads
 * the caller id, eid and uid to construct a Gasto, registers the call, and marks it as a success
 * or a failure. Both paths end in JObject.Parse, so each must produce JSON object text.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;
using Controllers.Miscelanea;
using Controllers.Seguridad;
using IUsuario = Controllers.Seguridad.IUsuario;
using Controllers.Servicio;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using samcore;

namespace Controllers.Servicios.Servicio
{
    [Authorize]
    [RoutePrefix("api/gas")]
    public class GastosController : ApiController
    {
        [HttpGet]
        [Route("catalogo")]
        public JObject f_job_obtenerCatalogoGasto()
        {
            var utilizacion = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            var url = HttpContext.Current.Request.Url.AbsoluteUri;
            respuesta rs;
            string resultado;

            IUsuario usuario = new Usuario();
            // This id is used for the usage registration and to construct Gasto, so both refer to
            // the same caller.
            var idUsuario = usuario.f_int_obtenerIdUsuario();

            IMiscelaneaWS miscelaneaWS = new MiscelaneaWS();
            var id = utilizacion.f_int_registrarPeticion(idUsuario, "[" + miscelaneaWS.GetUserIP() + "] [" + url + "]", "gas", "f_job_obtenerCatalogoGasto", "");

            try
            {
                IGasto gasto = new Gasto(idUsuario, usuario.f_str_obtenerEid(), usuario.f_str_obtenerUid());
                resultado = gasto.f_str_obtenerCatalogoGasto();
                rs = respuesta.exitoso;
                utilizacion.s_marcarRespuestaPeticion(id, true, rs.ToString() + "|" + resultado);
            }
            catch (Exception ex)
            {
                // On failure the built error object's text replaces the result, so JObject.Parse
                // still receives an object rather than the exception text.
                resultado = miscelaneaWS.f_job_armarRespuesta(null, ex.Message, 0).ToString();
                rs = respuesta.error;
                utilizacion.s_marcarRespuestaPeticion(id, false, rs.ToString() + "|" + ex.Message + "|" + ex.StackTrace);
            }

            return JObject.Parse(resultado);
        }
    }
}
