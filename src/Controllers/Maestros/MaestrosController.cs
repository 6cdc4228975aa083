/*
 * Exposes two lookups of master tables under api/buscar, both delegating to Maestro and returning
 * its JSON array. The GET route takes the table and filter from the URL path. The POST route
 * identado passes the raw JSON body, which also carries the indenter. Each action logs the call
 * first to get a record id, then marks that record as success with the response or as error with
 * message and stack trace. Errors are answered with a one-element array.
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
    [RoutePrefix("api/buscar")]
    public class MaestrosController : ApiController
    {

        [HttpGet]
        [Route("{tabla}/{filtro}")]
        public JArray f_job_listarMaestro(string tabla, string filtro)
        {
            IUtilizacionServicios miServicio = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string request_uri = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario miUsuario = new Usuario();
            int idUsuario = miUsuario.f_int_obtenerIdUsuario();
            int idRegistro = 0;
            IMiscelaneaWS miMis = new MiscelaneaWS();
            idRegistro = miServicio.f_int_registrarPeticion(idUsuario, "[" + miMis.GetUserIP() + "] [" + request_uri + "]"
                , "maestro", "f_job_listarMaestro", tabla);
            string respuesta;
            try
            {
                // No check on idUsuario is made before Maestro is built; the id is passed on as it
                // is.
                respuesta = new Maestro(idUsuario, miUsuario.f_str_obtenerEid(), miUsuario.f_str_obtenerUid()).f_str_listarMaestro(tabla, filtro);
                miServicio.s_marcarRespuestaPeticion(idRegistro, true, samcore.respuesta.exito.ToString() + "|" + respuesta);
            }
            catch (Exception ex)
            {
                // Brackets turn the single error object into array text so the parse below
                // succeeds.
                respuesta ="["+ (miMis.f_job_armarRespuesta(null, ex.Message, 0).ToString()) + "]";
                miServicio.s_marcarRespuestaPeticion(idRegistro, false, samcore.respuesta.error.ToString() + "|" + ex.Message 
                    + "|"+ex.StackTrace);
            }
            // The parse sits outside the try, so the Maestro result must be JSON array text for
            // the success path to return normally.
            return JArray.Parse(respuesta);


        }
        [HttpPost]
        [Route("identado")]
        public async System.Threading.Tasks.Task< JArray> f_jar_listarMaestro()
        {
            string p_str_request = await Request.Content.ReadAsStringAsync();
            string respuesta;
            string request_uri = HttpContext.Current.Request.Url.AbsoluteUri;
            IUtilizacionServicios miServicio = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            IUsuario miUsuario = new Usuario();
            int idUsuario = miUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS miMis = new MiscelaneaWS();
            int idRegistro = miServicio.f_int_registrarPeticion(idUsuario, "[" + miMis.GetUserIP() + "] [" + request_uri + "]"
                , "maestro", "f_jar_listarMaestro", p_str_request);
            try
            { 
                respuesta = new Maestro(idUsuario, miUsuario.f_str_obtenerEid(), miUsuario.f_str_obtenerUid()).f_str_listarMaestro(p_str_request);
                miServicio.s_marcarRespuestaPeticion(idRegistro, true, samcore.respuesta.exito.ToString() + "|" + respuesta);
            }
            catch (Exception ex)
            {
                respuesta = "["+ (miMis.f_job_armarRespuesta(null, ex.Message, 0).ToString()) + "]";
                miServicio.s_marcarRespuestaPeticion(idRegistro, false, samcore.respuesta.error.ToString() + "|" + ex.Message 
                    + "|"+ex.StackTrace);
            }
            // Same return rule as the GET: error text is bracketed, and success text must already
            // be an array.
            return JArray.Parse(respuesta);

        }
    }   
}
