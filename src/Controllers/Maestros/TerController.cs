/*
 * Exposes four write endpoints under api/ter for third parties and price lists: POST and PUT on
 * tercero, and POST and PUT on lista. All four follow one pipeline. They read the raw body, log
 * the call with the usage service to get a record id, resolve the user, and, only for a positive
 * user id, hand the body to a ter instance, which answers with a JSON array of per-item results.
 * The record is then closed as success with that answer, or as error with message and stack trace.
 * Failures and unknown users are answered with a one-element array.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using capadatos;
using samm_logica;
using Controllers;
using Controllers.Seguridad;
using IUsuario = Controllers.Seguridad.IUsuario;
using Controllers.Miscelanea;
using Newtonsoft.Json.Linq;
using samcore;


namespace Controllers.Maestros
{
    [AuthorizeAttribute]
    [RoutePrefix("api/ter")]
    public class TerController : ApiController
    {
        
        // POST api/ter/tercero
        [HttpPost]
        [Route("tercero")]
        public async Task<JArray> f_str_agregarTerceros()
        {
            // The body is read first so the full request text can be stored with the log record.
            string request = await Request.Content.ReadAsStringAsync();
            string respuesta = "";
            IUtilizacionServicios miServicio = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string request_uri = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario miUsuario = new Usuario();
            int idUsuario = miUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS miMis = new MiscelaneaWS();
            // The category ter and the action name label the entry; the record id returned here is
            // the key every later mark call uses.
            int idRegistro = miServicio.f_int_registrarPeticion(idUsuario, "[" + miMis.GetUserIP() + "] [" + request_uri + "]"
                , "ter", "f_str_agregarTerceros", request);
            // A non-positive id means the user could not be resolved; ter is then never built, and
            // the error message names the identity from the HTTP context.
            if (idUsuario > 0)
            {
                try
                {
                    // ter receives the id, eid and uid that it passes to Fabricacliente for every
                    // item in the batch.
                    Iter miTercero = new ter(miUsuario.f_int_obtenerIdUsuario(), miUsuario.f_str_obtenerEid(), miUsuario.f_str_obtenerUid());
                    respuesta = miTercero.f_str_agregarTerceros(request);
                    // Success here only means ter returned; item-level problems such as a missing
                    // tercero_nit stay inside the returned array and do not turn the record into
                    // an error.
                    miServicio.s_marcarRespuestaPeticion(idRegistro, true, samcore.respuesta.exito.ToString() + "|" + respuesta);
                }
                catch (Exception err)
                {
                    // Only exceptions reach here, for example a body that is not JSON or has no
                    // ter_tercero array, which ter throws while parsing.
                    respuesta = "["+(miMis.f_job_armarRespuesta(null, err.Message, 0).ToString()) + "]";
                    miServicio.s_marcarRespuestaPeticion(idRegistro, false, samcore.respuesta.error.ToString() + "|" + err.Message 
                        + "|"+err.StackTrace);
                }
            }
            else
            {
                // The response text itself is logged, so the record keeps the same message the
                // caller receives.
                respuesta = "[" + (miMis.f_job_armarRespuesta(null, "No Existe el usuario " + HttpContext.Current.User.Identity.Name, 0).ToString()) + "]";
                miServicio.s_marcarRespuestaPeticion(idRegistro, false
                    , samcore.respuesta.error.ToString() + "|" + respuesta);
            }
            // Both branches end in this parse; the brackets added on the error paths let the
            // single objects pass.
            return JArray.Parse(respuesta);
        }

        // PUT api/ter/tercero
        [HttpPut]
        [Route("tercero")]
        public async Task<JArray> f_str_actualizarTerceros()
        {
            // Same pipeline as the POST, but ter updates every listed third party without first
            // checking whether it exists.
            string request = await Request.Content.ReadAsStringAsync();
            string respuesta = "";
            IUtilizacionServicios miServicio = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string request_uri = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario miUsuario = new Usuario();
            int idUsuario = miUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS miMis = new MiscelaneaWS();
            int idRegistro = miServicio.f_int_registrarPeticion(idUsuario, "[" + miMis.GetUserIP() + "] [" + request_uri + "]"
                , "ter", "f_str_actualizarTerceros", request);
            if (idUsuario > 0)
            {
                try
                {
                    Iter miTercero = new ter(miUsuario.f_int_obtenerIdUsuario(), miUsuario.f_str_obtenerEid(), miUsuario.f_str_obtenerUid());
                    // For updates, ter counts only an empty client message as success, while the
                    // POST also accepts a message starting with ok|.
                    respuesta = miTercero.f_str_actualizarTerceros(request);
                    miServicio.s_marcarRespuestaPeticion(idRegistro, true, samcore.respuesta.exito.ToString() + "|" + respuesta);
                }
                catch (Exception err)
                {
                    respuesta = "["+(miMis.f_job_armarRespuesta(null, err.Message, 0).ToString()) + "]";
                    // Message and stack trace are logged separately, split by the same bar used
                    // for the status.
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
            return JArray.Parse(respuesta);
        }

        // POST api/ter/lista
        [HttpPost]
        [Route("lista")]
        public async Task<JArray> f_str_agregarListaPrecio()
        {
            // Price lists go through the same pipeline; the body must hold a cat_listaPrecio
            // array.
            string request = await Request.Content.ReadAsStringAsync();
            string respuesta = "";
            IUtilizacionServicios miServicio = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string request_uri = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario miUsuario = new Usuario();
            int idUsuario = miUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS miMis = new MiscelaneaWS();
            int idRegistro = miServicio.f_int_registrarPeticion(idUsuario, "[" + miMis.GetUserIP() + "] [" + request_uri + "]"
                , "ter", "f_str_agregarListaPrecio", request);
            if (idUsuario > 0)
            {
                try
                {
                    Iter miTercero = new ter(miUsuario.f_int_obtenerIdUsuario(), miUsuario.f_str_obtenerEid(), miUsuario.f_str_obtenerUid());
                    // Each list entry needs a non-empty listaPrecio_codigo; entries without one
                    // get a schema message in the returned array instead of an exception.
                    respuesta = miTercero.f_str_agregarListaPrecio(request);
                    miServicio.s_marcarRespuestaPeticion(idRegistro, true, samcore.respuesta.exito.ToString() + "|" + respuesta);
                }
                catch (Exception err)
                {
                    // An exception ends the whole batch, so results already built for earlier
                    // entries are not returned.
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
            return JArray.Parse(respuesta);
        }

        // PUT api/ter/lista
        [HttpPut]
        [Route("lista")]
        public async Task<JArray> f_str_actualizarListaPrecio()
        {
            // Update counterpart of the price-list POST, with the same body shape and per-entry
            // checks.
            string request = await Request.Content.ReadAsStringAsync();
            string respuesta = "";
            IUtilizacionServicios miServicio = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string request_uri = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario miUsuario = new Usuario();
            int idUsuario = miUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS miMis = new MiscelaneaWS();
            int idRegistro = miServicio.f_int_registrarPeticion(idUsuario, "[" + miMis.GetUserIP() + "] [" + request_uri + "]"
                , "ter", "f_str_actualizarListaPrecio", request);
            if (idUsuario > 0)
            {
                try
                {
                    Iter miTercero = new ter(miUsuario.f_int_obtenerIdUsuario(), miUsuario.f_str_obtenerEid(), miUsuario.f_str_obtenerUid());
                    // An empty client message becomes ok| followed by the a_str_listaPrecio value
                    // the client wrote into lp.
                    respuesta = miTercero.f_str_actualizarListaPrecio(request);
                    miServicio.s_marcarRespuestaPeticion(idRegistro, true, samcore.respuesta.exito.ToString() + "|" + respuesta);
                }
                catch (Exception err)
                {
                    respuesta = "["+(miMis.f_job_armarRespuesta(null, err.Message, 0).ToString()) + "]";
                    miServicio.s_marcarRespuestaPeticion(idRegistro, false, samcore.respuesta.error.ToString() + "|" + err.Message 
                        + "|"+err.StackTrace);
                }
            }
            else
            {
                // Same unknown-user answer as the other three actions, logged as error with the
                // returned text.
                respuesta = "[" + (miMis.f_job_armarRespuesta(null, "No Existe el usuario " + HttpContext.Current.User.Identity.Name, 0).ToString()) + "]";
                miServicio.s_marcarRespuestaPeticion(idRegistro, false
                    , samcore.respuesta.error.ToString() + "|" + respuesta);
            }
            return JArray.Parse(respuesta);
        }
        


    }
}
