/*
 * Serves GET api/maestros/familias and returns the family list from Familia for the current user
 * as a JSON array. The call is logged first to get a record id. Familia is then queried, and the
 * record is closed as success with the response or as error with the exception text.
 */
using Newtonsoft.Json.Linq;
using samcore;
using System;
using System.Web;
using System.Web.Http;
using Controllers.Miscelanea;
using Controllers.Seguridad;
using IUsuario = Controllers.Seguridad.IUsuario;

namespace Controllers.Maestros
{
    [AuthorizeAttribute]
    [RoutePrefix("api/maestros/familias")]
    public class FamiliasController : ApiController
    {
        [HttpGet]
        [Route("")]
        public JArray f_jar_getFamilias()
        {
            IUtilizacionServicios miServicio = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string request_uri = HttpContext.Current.Request.Url.AbsoluteUri;
            int idRegistro = 0;
            IUsuario miUsuario = new Usuario();
            IMiscelaneaWS miMis = new MiscelaneaWS();
            int idUsuario = miUsuario.f_int_obtenerIdUsuario();
            // Unlike the other controllers here, idUsuario is not checked; the id goes to Familia
            // as it is.
            idRegistro = miServicio.f_int_registrarPeticion(idUsuario, "[" + miMis.GetUserIP() + "] [" + request_uri + "]"
                , "cat", "f_jar_getFamilias", "");
            string respuesta = "";
            try
            {
                respuesta = new Familia(idUsuario, miUsuario.f_str_obtenerEid(), miUsuario.f_str_obtenerUid()).f_str_obtenerFamilias();
                // The success entry also repeats the record id between the status and the
                // response.
                miServicio.s_marcarRespuestaPeticion(idRegistro, true, samcore.respuesta.exito.ToString() 
                    + "|"+idRegistro.ToString()+"|" + respuesta);
            }
            catch (Exception ex)
            {
                respuesta = "["+(miMis.f_job_armarRespuesta(null, ex.Message, 0).ToString()) + "]";
                // The whole exception, not only its message, is joined into the log entry.
                miServicio.s_marcarRespuestaPeticion(idRegistro,false,samcore.respuesta.error.ToString() + "|" + ex);
            }
            return JArray.Parse(respuesta);

        }
    }
}
