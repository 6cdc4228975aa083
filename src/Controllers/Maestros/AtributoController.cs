/*
 * Exposes a POST endpoint under api/cat that creates attributes, next to Get, Put and Delete
 * actions that return fixed values or do nothing. The POST action reads the raw body, logs the
 * call through the usage service to get a record id, resolves the current user, and passes the
 * body to Atributo. It then marks that same record as success or error. Every outcome goes back as
 * a JSON array: Atributo's own text on success, or a one-element array built by MiscelaneaWS on
 * failure.
 */
using Controllers.Miscelanea;
using Controllers.Seguridad;
using IUsuario = Controllers.Seguridad.IUsuario;
using Newtonsoft.Json.Linq;
using samcore;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace Controllers.Maestros
{
    [AuthorizeAttribute]
    [RoutePrefix("api/cat")]
    public class AtributoController : ApiController
    {
        // GET api/<controller>
        public IEnumerable<string> Get()
        {
            // Fixed values; no data is read.
            return new string[] { "value1", "value2" };
        }

        // GET api/<controller>/5
        public string Get(int id)
        {
            return "value";
        }

        // POST api/cat/atributo
        [HttpPost]
        [Route("atributo")]
        public async System.Threading.Tasks.Task<JArray> f_str_crearAtributo()
        {
            string request = await Request.Content.ReadAsStringAsync();
            string respuesta = "";
            string request_uri = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario miUsuario = new Usuario();
            IUtilizacionServicios miServicio = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            int idUsuario = miUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS miMis = new MiscelaneaWS();
            // The call is logged before the user check, so requests from unresolved users also get
            // a record id, which the branches below close.
            int idRegistro = miServicio.f_int_registrarPeticion(idUsuario, "[" + miMis.GetUserIP() + "] [" + request_uri + "]"
                , "ter", "f_str_crearAtributo", request);
            // Only a positive id counts as a known user; zero or a negative id skips Atributo and
            // returns an error entry.
            if (idUsuario > 0)
            {
                try
                {
                    IAtributo miAtributo = new Atributo(miUsuario.f_int_obtenerIdUsuario(), miUsuario.f_str_obtenerEid(), miUsuario.f_str_obtenerUid());
                    respuesta = miAtributo.f_str_crearAtributo(request);
                    miServicio.s_marcarRespuestaPeticion(idRegistro, true, samcore.respuesta.exito.ToString() + "|" + respuesta);
                }
                catch (Exception err)
                {
                    // Brackets around the single response object keep the final JArray.Parse valid
                    // on the error path.
                    respuesta = "["+(miMis.f_job_armarRespuesta(null, err.Message, 0).ToString()) + "]";
                    miServicio.s_marcarRespuestaPeticion(idRegistro, false, samcore.respuesta.error.ToString() + "|"+err.Message + "|" + err.StackTrace);
                }
            }
            else
            {
                respuesta = "[" + (miMis.f_job_armarRespuesta(null, "No Existe el usuario " + HttpContext.Current.User.Identity.Name, 0).ToString()) + "]";
                miServicio.s_marcarRespuestaPeticion(idRegistro, false
                    , samcore.respuesta.error.ToString() + "|" + respuesta);
            }
            // This parse runs outside the try, so on the success path Atributo's result must
            // already be JSON array text or the action throws after the record was marked as
            // successful.
            return JArray.Parse(respuesta);
        }

        // PUT api/<controller>/5
        public void Put(int id, [FromBody] string value)
        {
        }

        // DELETE api/<controller>/5
        public void Delete(int id)
        {
        }
    }
}
