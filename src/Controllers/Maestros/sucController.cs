/*
 * Exposes create and update endpoints at api/ter/sucursal for sucursal records, sharing the
 * api/ter prefix with TerController but using its own route. Each action reads the raw body, logs
 * the call to get a record id, resolves the user, and, for a positive id, passes the body to
 * Sucursales. The record is then marked as success with the answer from Sucursales, or as error
 * with message and stack trace. Errors and unknown users are answered as a one-element JSON array,
 * so the final parse always gets array text on those paths.
 */
using Controllers.Miscelanea;
using Controllers.Seguridad;
using IUsuario = Controllers.Seguridad.IUsuario;
using Newtonsoft.Json.Linq;
using samcore;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;

namespace Controllers.Maestros
{
    [AuthorizeAttribute]
    [RoutePrefix("api/ter")]
    public class sucController : ApiController
    {

        // POST api/ter/sucursal
        [HttpPost]
        [Route("sucursal")]
        public async Task<JArray> f_str_agregarSucursal()
        {
            // Reading the body first lets the whole request text be stored with the log entry.
            string request = await Request.Content.ReadAsStringAsync();
            string respuesta = "";
            IUtilizacionServicios miServicio = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string request_uri = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario miUsuario = new Usuario();
            int idUsuario = miUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS miMis = new MiscelaneaWS();
            // The log entry carries the category ter and the action name; the returned record id
            // ties the later mark call to this request.
            int idRegistro = miServicio.f_int_registrarPeticion(idUsuario, "[" + miMis.GetUserIP() + "] [" + request_uri + "]"
                , "ter", "f_str_agregarSucursal", request);
            // Non-positive ids skip Sucursales entirely; the record is closed as error with the
            // same text returned to the caller.
            if (idUsuario > 0)
            {
                try
                {
                    // A new Sucursales is built for each request from the user's id, eid and uid.
                    Isucursal mitSucursal = new Sucursales(miUsuario.f_int_obtenerIdUsuario(), miUsuario.f_str_obtenerEid(), miUsuario.f_str_obtenerUid());
                    respuesta = mitSucursal.f_str_agregarSucursal(request);
                    // Any answer Sucursales returns without throwing is logged as success,
                    // whatever it contains.
                    miServicio.s_marcarRespuestaPeticion(idRegistro, true, samcore.respuesta.exito.ToString() + "|" + respuesta);
                }
                catch (Exception err)
                {
                    // Bracketing the single error object keeps the parse below valid.
                    respuesta = "[" + (miMis.f_job_armarRespuesta(null, err.Message, 0).ToString()) + "]";
                    miServicio.s_marcarRespuestaPeticion(idRegistro, false, samcore.respuesta.error.ToString() + "|" + err.Message 
                        + "|"+err.StackTrace);
                }
            }
            else
            {
                respuesta = "[" + (miMis.f_job_armarRespuesta(null, "No Existe el usuario " + HttpContext.Current.User.Identity.Name, 0).ToString()) + "]";
                miServicio.s_marcarRespuestaPeticion(idRegistro, false
                    , samcore.respuesta.error.ToString() + "|" + respuesta);
            }
            // The parse is outside the try, so the success answer must be JSON array text or the
            // action throws after logging success.
            return JArray.Parse(respuesta);
        }

        // PUT api/ter/sucursal
        [HttpPut]
        [Route("sucursal")]
        public async Task<JArray> f_str_actualizarSucursal()
        {
            // Update counterpart of the POST; it differs only in the Sucursales method called and
            // the logged action name.
            string request = await Request.Content.ReadAsStringAsync();
            string respuesta = "";
            IUtilizacionServicios miServicio = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string request_uri = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario miUsuario = new Usuario();
            int idUsuario = miUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS miMis = new MiscelaneaWS();
            int idRegistro = miServicio.f_int_registrarPeticion(idUsuario, "[" + miMis.GetUserIP() + "] [" + request_uri + "]"
                , "ter", "f_str_actualizarSucursal", request);
            // Same rule as the POST: only a positive user id reaches Sucursales.
            if (idUsuario > 0)
            {
                try
                {
                    Isucursal mitSucursal = new Sucursales(miUsuario.f_int_obtenerIdUsuario(), miUsuario.f_str_obtenerEid(), miUsuario.f_str_obtenerUid());
                    respuesta = mitSucursal.f_str_actualizarSucursal(request);
                    miServicio.s_marcarRespuestaPeticion(idRegistro, true, samcore.respuesta.exito.ToString() + "|" + respuesta);
                }
                catch (Exception err)
                {
                    respuesta = "[" + (miMis.f_job_armarRespuesta(null, err.Message, 0).ToString()) + "]";
                    // Message and stack trace are stored separately, split by bars after the error
                    // status.
                    miServicio.s_marcarRespuestaPeticion(idRegistro, false, samcore.respuesta.error.ToString() + "|" + err.Message 
                        + "|"+err.StackTrace);
                }
            }
            else
            {
                // The unresolved identity name is included so the logged text and the response
                // name the caller.
                respuesta = "[" + (miMis.f_job_armarRespuesta(null, "No Existe el usuario " + HttpContext.Current.User.Identity.Name, 0).ToString()) + "]";
                miServicio.s_marcarRespuestaPeticion(idRegistro, false
                    , samcore.respuesta.error.ToString() + "|" + respuesta);
            }
            return JArray.Parse(respuesta);
        }
    }
}
