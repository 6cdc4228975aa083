/*
 * Exposes contract operations under api/cnt as HTTP POST actions that wrap calls to Contrato.
 * Every action follows one sequence: resolve the calling user through Usuario, record the request
 * with the usage service (user id, client IP and URL, module cnt, action name and body), run the
 * Contrato method with the user's id, eid and uid, then mark that same record as succeeded or
 * failed. Exceptions from the call are caught and turned into a JSON error reply, so clients get
 * an HTTP 200 body either way, while the record keeps the message and stack trace.
 */
using Controllers.Miscelanea;
using Controllers.Seguridad;
using IUsuario = Controllers.Seguridad.IUsuario;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using samcore;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Http;
using System.Threading.Tasks;
using System.Security.Cryptography;
using capadatos.samm_datos;
using capadatos;
using BRIVINEX.Models.Request;

namespace Controllers.Mantenimiento
{
    /// <summary>
    /// Authorize and BasicAuthFilter both apply to every action in this controller before any
    /// method code runs.
    /// </summary>
    [Authorize]
    [BasicAuthFilter]
    [RoutePrefix("api/cnt")]
    public class ContratoController : ApiController
    {

        [HttpPost]
        [Route("ot/visita")]
        public async Task<JObject> f_job_crearOTVisita()
        {
            // The body is read as raw text and handed to Contrato unparsed, so its shape is
            // checked only by the Contrato method.
            string data = await Request.Content.ReadAsStringAsync();
            string retorno;
            IUtilizacionServicios oUtilizacion = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string strUrl = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario objUsuario = new Usuario();
            int intIdUsuario = objUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS objMiscelanea = new MiscelaneaWS();
            // The request is recorded before the try so its id is available to both the success
            // and the failure mark below.
            int intIdRespuestaPeticion = oUtilizacion.f_int_registrarPeticion(intIdUsuario, "[" + objMiscelanea.GetUserIP() + "] [" + strUrl + "]", "cnt", "f_job_crearOTVisita", data);
            try
            {
                // A new Contrato is built per request from the current user's id, eid and uid;
                // nothing is kept between calls.
                IContrato oContrato = new Contrato(intIdUsuario, objUsuario.f_str_obtenerEid(), objUsuario.f_str_obtenerUid());
                retorno = oContrato.f_str_crearOTVisita(data);
                // The success mark stores the respuesta.ok prefix, a pipe and the raw result
                // string.
                oUtilizacion.s_marcarRespuestaPeticion(intIdRespuestaPeticion, true, respuesta.ok + "|" + retorno);
            }
            catch (Exception e)
            {
                retorno = objMiscelanea.f_job_armarRespuesta(null, e.Message).ToString();
                // The reply sent to the client carries only the message; the stack trace goes to
                // the request record alone.
                oUtilizacion.s_marcarRespuestaPeticion(intIdRespuestaPeticion, false, respuesta.error + "|" + e.Message + "|" + e.StackTrace);
            }

            // Parsing sits after the try/catch, so a result that is not a JSON object throws out
            // of the action after the record was already marked as succeeded.
            return JObject.Parse(retorno);
        }

        [HttpPost]
        [Route("cambiarEstado")]
        public async Task<JObject> f_obj_cntCambiarEstado()
        {
            string data = await Request.Content.ReadAsStringAsync();
            string retorno;
            IUtilizacionServicios oUtilizacion = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string strUrl = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario objUsuario = new Usuario();
            int intIdUsuario = objUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS objMiscelanea = new MiscelaneaWS();
            int intIdRespuestaPeticion = oUtilizacion.f_int_registrarPeticion(intIdUsuario, "[" + objMiscelanea.GetUserIP() + "] [" + strUrl + "]", "cnt", "f_obj_cntCambiarEstado", data);
            try
            {
                IContrato oContrato = new Contrato(intIdUsuario, objUsuario.f_str_obtenerEid(), objUsuario.f_str_obtenerUid());
                // Delegates the whole body to the contract's state-change method; logging and
                // error handling match f_job_crearOTVisita.
                retorno = oContrato.f_str_cambiarEstadoDocumentoAPI(data);
                oUtilizacion.s_marcarRespuestaPeticion(intIdRespuestaPeticion, true, respuesta.ok + "|" + retorno);
            }
            catch (Exception e)
            {
                retorno = objMiscelanea.f_job_armarRespuesta(null, e.Message).ToString();
                oUtilizacion.s_marcarRespuestaPeticion(intIdRespuestaPeticion, false, respuesta.error + "|" + e.Message + "|" + e.StackTrace);
            }

            return JObject.Parse(retorno);
        }

        [HttpPost]
        [Route("otXSol")]
        public async Task<JObject> f_obj_agruparOTsXSol()
        {
            string data = await Request.Content.ReadAsStringAsync();
            string retorno;
            IUtilizacionServicios oUtilizacion = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string strUrl = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario objUsuario = new Usuario();
            int intIdUsuario = objUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS objMiscelanea = new MiscelaneaWS();
            int intIdRespuestaPeticion = oUtilizacion.f_int_registrarPeticion(intIdUsuario, "[" + objMiscelanea.GetUserIP() + "] [" + strUrl + "]", "cnt", "f_obj_agruparOTsXSol", data);
            try
            {
                IContrato oContrato = new Contrato(intIdUsuario, objUsuario.f_str_obtenerEid(), objUsuario.f_str_obtenerUid());
                // Same wrapper, here around f_str_agruparOTsXSol, with the body again passed
                // through as text.
                retorno = oContrato.f_str_agruparOTsXSol(data);
                oUtilizacion.s_marcarRespuestaPeticion(intIdRespuestaPeticion, true, respuesta.ok + "|" + retorno);
            }
            catch (Exception e)
            {
                retorno = objMiscelanea.f_job_armarRespuesta(null, e.Message).ToString();
                oUtilizacion.s_marcarRespuestaPeticion(intIdRespuestaPeticion, false, respuesta.error + "|" + e.Message + "|" + e.StackTrace);
            }

            return JObject.Parse(retorno);
        }

        /// <summary>
        /// consume el metodo postCrearOt de la clase Contrato
        /// </summary>
        [HttpPost]
        [Route("postCrearOt")]
        public async Task<JObject> f_obj_postCrearOtCronograma()
        {
            string data = await Request.Content.ReadAsStringAsync();
            string retorno;
            IUtilizacionServicios oUtilizacion = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string strUrl = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario objUsuario = new Usuario();
            int intIdUsuario = objUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS objMiscelanea = new MiscelaneaWS();
            int intIdRespuestaPeticion = oUtilizacion.f_int_registrarPeticion(intIdUsuario, "[" + objMiscelanea.GetUserIP() + "] [" + strUrl + "]", "cnt", "f_obj_postCrearOtCronograma", data);
            try
            {
                IContrato oContrato = new Contrato(intIdUsuario, objUsuario.f_str_obtenerEid(), objUsuario.f_str_obtenerUid());
                // Same wrapper around f_str_postCrearOtCronograma, recorded under the action name
                // f_obj_postCrearOtCronograma.
                retorno = oContrato.f_str_postCrearOtCronograma(data);
                oUtilizacion.s_marcarRespuestaPeticion(intIdRespuestaPeticion, true, respuesta.ok + "|" + retorno);
            }
            catch (Exception e)
            {
                retorno = objMiscelanea.f_job_armarRespuesta(null, e.Message).ToString();
                oUtilizacion.s_marcarRespuestaPeticion(intIdRespuestaPeticion, false, respuesta.error + "|" + e.Message + "|" + e.StackTrace);
            }

            return JObject.Parse(retorno);
        }

        /// <summary>
        /// consume el metodo  f_proyectarVisitasPeriodicas de la clase Contrato
        /// </summary>
        [HttpPost]
        [Route("proyectarVisitasPeriodicas")]
        public async Task<IHttpActionResult> f_proyectarVisitasPeriodicas([FromBody] List<ProyectarVisitasPeriodicasRequest> proyectarVisitasPeriodicasRequests)
        {

            // Here Web API binds the body to a list of ProyectarVisitasPeriodicasRequest, so the
            // record gets that list re-serialized with JsonConvert instead of the raw text that
            // was sent.
            IUtilizacionServicios utilizacion = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string strUrl = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario objUsuario = new Usuario();
            int idUsuario = objUsuario.f_int_obtenerIdUsuario();
            // The static MiscelaneaWS.f_str_getUserIP supplies the client IP here instead of an
            // instance GetUserIP call.
            int t_int_idRpeticion = utilizacion.f_int_registrarPeticion(idUsuario, "[" + MiscelaneaWS.f_str_getUserIP() + "] [" + strUrl + "]", "cnt", "f_proyectarVisitasPeriodicas", JsonConvert.SerializeObject(proyectarVisitasPeriodicasRequests));
            try
            {
                IContrato oContrato = new Contrato(idUsuario, objUsuario.f_str_obtenerEid(), objUsuario.f_str_obtenerUid());
                // The Contrato call is awaited, so the record is marked only after the projection
                // has finished or thrown.
                JObject respuestaOk = await oContrato.f_proyectarVisitasPeriodicas(proyectarVisitasPeriodicasRequests);

                utilizacion.s_marcarRespuestaPeticion(t_int_idRpeticion, true, respuesta.ok + "|" + respuestaOk);
                // Both branches return through Ok, so success and error replies alike go out with
                // HTTP 200 and callers must read the body to tell them apart.
                return Ok(respuestaOk);
            }
            catch (Exception e)
            {
                utilizacion.s_marcarRespuestaPeticion(t_int_idRpeticion, false, respuesta.error + "|" + e.Message + "|" + e.StackTrace);

                // The error body comes from f_job_armarRespuestaError built from the exception
                // message only.
                return Ok(MiscelaneaWS.f_job_armarRespuestaError(e.Message));
            }

        }
    }
}
