/*
 * Exposes equipment operations under api/equ: creating and updating equipment, reading one by
 * serial, listing fields, registering events, variables and characteristics, reading a checklist
 * and listing equipment. Each action resolves the user through Usuario, records the request with
 * the usage service, calls an Equipo built with that user's id, eid and uid, and marks the same
 * record as succeeded with ok| and the result or as failed with error|, message and stack trace.
 * The create, update and event routes skip Equipo when the resolved user id is not positive.
 * Caught errors still come back as a JSON body, not an error status.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using Controllers.Miscelanea;
using Controllers.Seguridad;
using IUsuario = Controllers.Seguridad.IUsuario;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using samcore;

namespace Controllers.Mantenimiento
{
    /// <summary>
    /// Authorize is the only class-level filter; listarEquipos adds BearerAuthFilter on top of it.
    /// </summary>
    [Authorize]
    [RoutePrefix("api/equ")]
    public class EquipoController : ApiController
    {
        [HttpPost]
        [Route("equipo")]
        public async Task<JArray> f_str_crearEquipos()
        {
            // The raw body is read first and passed to Equipo unparsed.
            string data = await Request.Content.ReadAsStringAsync();
            string retorno = "";
            IUtilizacionServicios oUtilizacion = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string strUrl = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario objUsuario = new Usuario();
            int intIdUsuario = objUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS objMiscelanea = new MiscelaneaWS();
            // The request is recorded before the user check, so a call whose user id is zero or
            // below still leaves a record under that id.
            int intIdRespuestaPeticion = oUtilizacion.f_int_registrarPeticion(intIdUsuario, "[" + objMiscelanea.GetUserIP() + "] [" + strUrl + "]", "equ", "f_str_crearEquipos", data);

            // A user id of zero or below skips Equipo entirely and takes the not-found reply in
            // the else branch.
            if (intIdUsuario > 0)
            {
                try
                {
                    IEquipo oEquipo = new Equipo(objUsuario.f_int_obtenerIdUsuario(), objUsuario.f_str_obtenerEid(), objUsuario.f_str_obtenerUid());
                    // The result is later parsed with JArray.Parse, so Equipo has to return a JSON
                    // array here.
                    retorno = oEquipo.f_str_crearEquipos(data);
                    oUtilizacion.s_marcarRespuestaPeticion(intIdRespuestaPeticion, true, respuesta.ok + "|" + retorno);
                }
                catch (Exception e)
                {
                    // The single error object is wrapped in brackets so the reply still parses
                    // below as a one-element array.
                    retorno = "[" + objMiscelanea.f_job_armarRespuesta(null, e.Message) + "]";
                    oUtilizacion.s_marcarRespuestaPeticion(intIdRespuestaPeticion, false, respuesta.error + "|" + e.Message + "|" + e.StackTrace);
                }
            }
            else
            {
                // The reply names the authenticated identity for which no user id was found.
                retorno = "[" + objMiscelanea.f_job_armarRespuesta(null, "No Existe el usuario " + HttpContext.Current.User.Identity.Name) + "]";
                // Here the record stores the bracketed reply itself rather than a message and
                // stack trace.
                oUtilizacion.s_marcarRespuestaPeticion(intIdRespuestaPeticion, false, respuesta.error + "|" + retorno);
            }

            // Parsing follows the if/else outside any try, so a non-array result from Equipo
            // throws after the record was marked as succeeded.
            return JArray.Parse(retorno);
        }

        [HttpPut]
        [Route("equipo")]
        public async Task<JArray> f_str_actualizarEquipos()
        {
            string data = await Request.Content.ReadAsStringAsync();
            string retorno = "";
            IUtilizacionServicios oUtilizacion = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string strUrl = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario objUsuario = new Usuario();
            int intIdUsuario = objUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS objMiscelanea = new MiscelaneaWS();
            int intIdRespuestaPeticion = oUtilizacion.f_int_registrarPeticion(intIdUsuario, "[" + objMiscelanea.GetUserIP() + "] [" + strUrl + "]", "equ", "f_str_actualizarEquipos", data);

            if (intIdUsuario > 0)
            {
                try
                {
                    IEquipo oEquipo = new Equipo(objUsuario.f_int_obtenerIdUsuario(), objUsuario.f_str_obtenerEid(), objUsuario.f_str_obtenerUid());
                    // Mirrors f_str_crearEquipos step for step, calling f_str_actualizarEquipos
                    // for the PUT verb on the same equipo route.
                    retorno = oEquipo.f_str_actualizarEquipos(data);
                    oUtilizacion.s_marcarRespuestaPeticion(intIdRespuestaPeticion, true, respuesta.ok + "|" + retorno);
                }
                catch (Exception e)
                {
                    retorno = "[" + objMiscelanea.f_job_armarRespuesta(null, e.Message) + "]";
                    oUtilizacion.s_marcarRespuestaPeticion(intIdRespuestaPeticion, false, respuesta.error + "|" + e.Message + "|" + e.StackTrace);
                }
            }
            else
            {
                retorno = "[" + objMiscelanea.f_job_armarRespuesta(null, "No Existe el usuario " + HttpContext.Current.User.Identity.Name) + "]";
                oUtilizacion.s_marcarRespuestaPeticion(intIdRespuestaPeticion, false, respuesta.error + "|" + retorno);
            }

            return JArray.Parse(retorno);
        }

        [HttpGet]
        [Route("equipo/{serial}")]
        public JObject f_job_infoEquipo(string serial)
        {
            string retorno;
            IUtilizacionServicios oUtilizacion = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            Usuario objUsuario = new Usuario();
            MiscelaneaWS objMiscelanea = new MiscelaneaWS();
            string strUrl = HttpContext.Current.Request.Url.AbsoluteUri;
            // This action reads the Usuario fields directly instead of the getter methods, records
            // under module maestro, and logs the serial as the body.
            int intIdRespuestaPeticion = oUtilizacion.f_int_registrarPeticion(objUsuario.m_int_idUsuario, "[" + objMiscelanea.GetUserIP() + "] [" + strUrl + "]", "maestro", "f_job_infoEquipo", serial);

            try
            {
                IEquipo oEquipo = new Equipo(objUsuario.m_int_idUsuario, objUsuario.m_str_eid, objUsuario.m_str_uid);
                retorno = oEquipo.f_str_consultarEquipo(serial);
                // The trailing argument is true on success here, whereas the other actions pass
                // false or leave it out.
                oUtilizacion.s_marcarRespuestaPeticion(intIdRespuestaPeticion, true, respuesta.ok + "|" + retorno, true);
            }
            catch (Exception e)
            {
                // Errors come back as a single JSON object, matching the JObject return type.
                retorno = objMiscelanea.f_job_armarRespuesta(null, e.Message).ToString();
                oUtilizacion.s_marcarRespuestaPeticion(intIdRespuestaPeticion, false, respuesta.error + "|" + e.Message + "|" + e.StackTrace, false);
            }

            return JObject.Parse(retorno);
        }

        [HttpGet]
        [Route("campos")]
        public JObject f_str_consultarCampos()
        {
            string retorno = "";
            IUtilizacionServicios oUtilizacion = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string strUrl = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario objUsuario = new Usuario();
            int intIdUsuario = objUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS objMiscelanea = new MiscelaneaWS();
            // No body exists for this GET, so an empty string is recorded in its place.
            int intIdRespuestaPeticion = oUtilizacion.f_int_registrarPeticion(intIdUsuario, "[" + objMiscelanea.GetUserIP() + "] [" + strUrl + "]", "equipos", "f_str_consultarCampos", "");

            try
            {
                IEquipo oEquipo = new Equipo(intIdUsuario, objUsuario.f_str_obtenerEid(), objUsuario.f_str_obtenerUid());
                // The route without a model delegates with the fixed value "4", so it replies as
                // campos/4 would, apart from the logged body.
                retorno = oEquipo.f_str_consultarCampos("4");
                oUtilizacion.s_marcarRespuestaPeticion(intIdRespuestaPeticion, true, respuesta.ok + "|" + retorno, false);
            }
            catch (Exception e)
            {
                retorno = objMiscelanea.f_job_armarRespuesta(null, e.Message).ToString();
                oUtilizacion.s_marcarRespuestaPeticion(intIdRespuestaPeticion, false, respuesta.error + "|" + e.Message + "|" + e.StackTrace, false);
            }
            return JObject.Parse(retorno);
        }

        [HttpGet]
        [Route("campos/{modelo}")]
        public JObject f_str_consultarCampos(string modelo)
        {

            string retorno = "";
            IUtilizacionServicios oUtilizacion = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string strUrl = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario objUsuario = new Usuario();
            int intIdUsuario = objUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS objMiscelanea = new MiscelaneaWS();
            int intIdRespuestaPeticion = oUtilizacion.f_int_registrarPeticion(intIdUsuario, "[" + objMiscelanea.GetUserIP() + "] [" + strUrl + "]", "equipos", "f_str_consultarCampos", modelo);

            try
            {
                IEquipo oEquipo = new Equipo(intIdUsuario, objUsuario.f_str_obtenerEid(), objUsuario.f_str_obtenerUid());
                // The model segment from the URL goes to Equipo as is and is also the logged body.
                retorno = oEquipo.f_str_consultarCampos(modelo);
                oUtilizacion.s_marcarRespuestaPeticion(intIdRespuestaPeticion, true, respuesta.ok + "|" + retorno, false);
            }
            catch (Exception e)
            {
                retorno = objMiscelanea.f_job_armarRespuesta(null, e.Message).ToString();
                oUtilizacion.s_marcarRespuestaPeticion(intIdRespuestaPeticion, false, respuesta.error + "|" + e.Message + "|" + e.StackTrace, false);
            }
            return JObject.Parse(retorno);
        }

        [HttpPost]
        [Route("evento")]
        public async Task<JArray> f_str_registrarEvento()
        {
            string data = await Request.Content.ReadAsStringAsync();
            string retorno = "";
            IUtilizacionServicios oUtilizacion = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string strUrl = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario objUsuario = new Usuario();
            int intIdUsuario = objUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS objMiscelanea = new MiscelaneaWS();
            int intIdRespuestaPeticion = oUtilizacion.f_int_registrarPeticion(intIdUsuario, "[" + objMiscelanea.GetUserIP() + "] [" + strUrl + "]", "equ", "f_str_registrarEvento", data);

            if (intIdUsuario > 0)
            {
                try
                {
                    IEquipo oEquipo = new Equipo(objUsuario.f_int_obtenerIdUsuario(), objUsuario.f_str_obtenerEid(), objUsuario.f_str_obtenerUid());
                    // Event registration follows the same user check and bracketed error form as
                    // f_str_crearEquipos.
                    retorno = oEquipo.f_str_registrarEvento(data);
                    oUtilizacion.s_marcarRespuestaPeticion(intIdRespuestaPeticion, true, respuesta.ok + "|" + retorno);
                }
                catch (Exception e)
                {
                    retorno = "[" + objMiscelanea.f_job_armarRespuesta(null, e.Message) + "]";
                    // Unlike the create and update catches, this failure mark passes false as a
                    // trailing argument.
                    oUtilizacion.s_marcarRespuestaPeticion(intIdRespuestaPeticion, false, respuesta.error + "|" + e.Message + "|" + e.StackTrace, false);
                }
            }
            else
            {
                retorno = "[" + objMiscelanea.f_job_armarRespuesta(null, "No Existe el usuario " + HttpContext.Current.User.Identity.Name) + "]";
                oUtilizacion.s_marcarRespuestaPeticion(intIdRespuestaPeticion, false, respuesta.error + "|" + retorno);
            }

            return JArray.Parse(retorno);
        }

        [HttpGet]
        [Route("checklist/{id_equipo}")]
        public IHttpActionResult f_obtenerChecklistXEquipo(int id_equipo)
        {
            string retorno; ;
            IUtilizacionServicios oUtilizacion = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string strUrl = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario objUsuario = new Usuario();
            int intIdUsuario = objUsuario.f_int_obtenerIdUsuario();
            // id_equipo arrives as an int from the route, and its string form is the logged body.
            int intIdRespuestaPeticion = oUtilizacion.f_int_registrarPeticion(intIdUsuario, "[" + MiscelaneaWS.f_str_getUserIP() + "] [" + strUrl + "]", "equipos", "f_obtenerChecklistXEquipo", id_equipo.ToString());

            try
            {
                // Equipo is created inline and used once for this call.
                retorno = new Equipo(intIdUsuario, objUsuario.f_str_obtenerEid(), objUsuario.f_str_obtenerUid()).f_obtenerChecklistXEquipo(id_equipo);
                // The record is marked as succeeded before the result is parsed; if JArray.Parse
                // then throws, the catch marks the same record again as failed.
                oUtilizacion.s_marcarRespuestaPeticion(intIdRespuestaPeticion, true, respuesta.ok + "|" + retorno, false);

                return Ok(JArray.Parse(retorno));
            }
            catch (Exception e)
            {
                oUtilizacion.s_marcarRespuestaPeticion(intIdRespuestaPeticion, false, respuesta.error + "|" + e.Message + "|" + e.StackTrace, false);

                // Failures reply through Ok with the object from f_job_armarRespuestaError, so the
                // status stays 200.
                return Ok(MiscelaneaWS.f_job_armarRespuestaError(e.Message));
            }
        }

        /// <summary>
        /// Método para registrar una variable
        /// </summary>
        /// <returns>Json con la respuesta del peticionador</returns>
        [HttpPost]
        [Route("registrarVariable")]
        public async Task<IHttpActionResult> f_registrarVariable()
        {
            string url = HttpContext.Current.Request.Url.AbsoluteUri;
            string body = await Request.Content.ReadAsStringAsync();
            IUsuario objUsuario = new Usuario();
            int intIdUsuario = objUsuario.f_int_obtenerIdUsuario();
            IUtilizacionServicios objUtilizacion = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            // The raw body is both logged and handed to Equipo unparsed.
            int intIdRespuestaPeticion = objUtilizacion.f_int_registrarPeticion(intIdUsuario, "[" + MiscelaneaWS.f_str_getUserIP() + "] [" + url + "]", "equipos", "f_registrarVariable", body);
            try
            {
                var equipo = new Equipo(intIdUsuario, objUsuario.f_str_obtenerEid(), objUsuario.f_str_obtenerUid()).f_job_registrarVariable(body); ;
                // Whatever f_job_registrarVariable returns is concatenated into the record as text
                // and also returned through Ok as the reply.
                objUtilizacion.s_marcarRespuestaPeticion(intIdRespuestaPeticion, true, respuesta.ok + "|" + equipo, false);

                return Ok(equipo);

            }
            catch (Exception e)
            {
                objUtilizacion.s_marcarRespuestaPeticion(intIdRespuestaPeticion, false, respuesta.error + "|" + e.Message + "|" + e.StackTrace, false);

                return Ok(MiscelaneaWS.f_job_armarRespuestaError(e.Message));
            }
        }

        /// <summary>
        /// Método para registrar de una característica
        /// </summary>
        /// <returns>Json con la respuesta del método</returns>
        [HttpPost]
        [Route("guardarCaracteristica")]
        public async Task<IHttpActionResult> f_guardarCaracteristica()
        {
            string url = HttpContext.Current.Request.Url.AbsoluteUri;
            string body = await Request.Content.ReadAsStringAsync();
            Usuario objUsuario = new Usuario();
            IUtilizacionServicios objUtilizacion = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            // Like f_job_infoEquipo, this action takes the user id, eid and uid from Usuario's
            // fields instead of the getters.
            int intIdRespuestaPeticion = objUtilizacion.f_int_registrarPeticion(objUsuario.m_int_idUsuario, "[" + MiscelaneaWS.f_str_getUserIP() + "] [" + url + "]", "equipos", "f_guardarCaracteristica", body);
            try
            {
                var caracteristica = new Equipo(objUsuario.m_int_idUsuario, objUsuario.m_str_eid, objUsuario.m_str_uid).f_job_guardarCaracteristica(body);
                // Interpolated strings give the same ok|result and error|message|trace layout used
                // by the concatenations elsewhere.
                objUtilizacion.s_marcarRespuestaPeticion(intIdRespuestaPeticion, true, $"{respuesta.ok}|{caracteristica}", false);

                return Ok(caracteristica);
            }
            catch (Exception e)
            {
                objUtilizacion.s_marcarRespuestaPeticion(intIdRespuestaPeticion, false, $"{respuesta.error}|{e.Message}|{e.StackTrace}", false);

                return Ok(MiscelaneaWS.f_job_armarRespuestaError(e.Message));
            }
        }

        /// <summary>
        /// BearerAuthFilter runs on this action in addition to the class-level Authorize.
        /// </summary>
        [HttpGet]
        [BearerAuthFilter]
        [Route("listarEquipos")]
        public JArray f_arr_listarEquipos()
        {

            string retorno = "";
            IUtilizacionServicios oUtilizacion = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string strUrl = HttpContext.Current.Request.Url.AbsoluteUri;
            Usuario objUsuario = new Usuario();
            int intIdUsuario = objUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS objMiscelanea = new MiscelaneaWS();
            int intIdRespuestaPeticion = oUtilizacion.f_int_registrarPeticion(intIdUsuario, "[" + objMiscelanea.GetUserIP() + "] [" + strUrl + "]", "equipos", "f_arr_listarEquipos", "");

            try
            {
                IEquipo oEquipo = new Equipo(intIdUsuario, objUsuario.f_str_obtenerEid(), objUsuario.f_str_obtenerUid());
                // The same user id goes both to the Equipo constructor and to f_str_listarEquipos.
                retorno = oEquipo.f_str_listarEquipos(intIdUsuario);
                oUtilizacion.s_marcarRespuestaPeticion(intIdRespuestaPeticion, true, respuesta.ok + "|" + retorno, false);
            }
            catch (Exception e)
            {
                oUtilizacion.s_marcarRespuestaPeticion(intIdRespuestaPeticion, false, respuesta.error + "|" + e.Message + "|" + e.StackTrace, false);

                // On failure the method returns early with f_jar_armarRespuestaError, whose result
                // fits the JArray return type.
                return MiscelaneaWS.f_jar_armarRespuestaError(e.Message);
            }

            // Reached only on success; the result must parse as a JSON array, and a parse failure
            // here is not caught.
            return JArray.Parse(retorno);
        }

    }
}
