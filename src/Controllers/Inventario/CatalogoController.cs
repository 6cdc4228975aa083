/*
 * Exposes catalog write operations as authenticated Web API actions under api/cat. There is one
 * POST and one PUT per catalog kind, plus a PUT for inventory. Each action hands the raw request
 * body to a Catalogo built from the current user and returns its text as a JSON array. Every
 * action runs the same sequence: read the body, record the request with the usage service, check
 * that the user id is positive, call the matching Catalogo method, then mark the recorded request
 * as succeeded or failed. The request id returned by the first record links it to the later
 * outcome mark. Catalogo failures and unknown users both come back as a bracketed error response
 * built by MiscelaneaWS, not as an HTTP error status.
 */
using Newtonsoft.Json.Linq;
using samcore;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using Controllers.Miscelanea;
using Controllers.Seguridad;
using IUsuario = Controllers.Seguridad.IUsuario;

namespace Controllers.Inventario
{
    /// <summary>
    /// Class-level authorization makes Web API refuse unauthenticated callers before any action
    /// runs, so no request record is written for them. The user-id check inside each action is a
    /// second gate for authenticated callers whose id comes back as zero or negative.
    /// </summary>
    [Authorize]
    [RoutePrefix("api/cat")]
    public class CatalogoController : ApiController
    {
        /// <summary>
        /// Handles POST api/cat/repuesto by passing the body to Catalogo.f_str_crearRepuestos.
        /// Every other action here repeats these steps in the same order, so the notes on ordering
        /// and edge cases in this method apply to all of them.
        /// </summary>
        [HttpPost]
        [Route("repuesto")]
        public async Task<JArray> f_str_crearRepuestos()
        {
            // The body is read as a raw string and never parsed in this controller. Catalogo
            // receives it unchanged, and an empty body arrives as an empty string.
            string camposPost = await Request.Content.ReadAsStringAsync();
            // Each of the three branches below assigns this before the final parse, so the initial
            // empty value never reaches JArray.Parse.
            string respuesta = "";
            IUtilizacionServicios oUtilizacion = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            // The absolute URI, including any query string, is stored in the request record beside
            // the caller IP.
            string strURLPeticion = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario oUsuario = new Usuario();
            // Any value of zero or less is treated below as an unknown user.
            int idUsuario = oUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS iMWS = new MiscelaneaWS();
            // Recording happens before the user check, so rejected calls also get a record. The
            // returned id is the only link between this record and the outcome written later by
            // s_marcarRespuestaPeticion. The origin text has the form "[ip] [uri]", the module is
            // "cat", and the operation name is a string literal, so renaming the C# method does
            // not change what is logged. This call sits outside the try, so an exception here
            // leaves the action before any response text is built.
            int idPeticionCatalogoCrearRepuestos = oUtilizacion.f_int_registrarPeticion(idUsuario, "[" + iMWS.GetUserIP() + "] [" + strURLPeticion + "]", "cat", "f_str_crearRepuestos", camposPost);

            // Only positive ids reach Catalogo. The else branch answers with an error array
            // instead of throwing or setting an HTTP error status.
            if (idUsuario > 0)
            {
                try
                {
                    // Catalogo receives the user's id, Eid and Uid. The id is read again from
                    // oUsuario rather than taken from idUsuario.
                    ICatalogo oCatalogo = new Catalogo(oUsuario.f_int_obtenerIdUsuario(), oUsuario.f_str_obtenerEid(), oUsuario.f_str_obtenerUid());
                    // Whatever string Catalogo returns is passed back verbatim and later given to
                    // JArray.Parse, so it must be JSON array text. An object or plain text would
                    // make that parse throw outside this try.
                    respuesta = oCatalogo.f_str_crearRepuestos(camposPost);
                    // The success record reads "<Exito text>|<response>". This call is inside the
                    // try, so an exception while writing it goes to the catch, which then replaces
                    // the Catalogo result with an error array.
                    oUtilizacion.s_marcarRespuestaPeticion(idPeticionCatalogoCrearRepuestos, true, samcore.respuesta.Exito.ToString() + "|" + respuesta);
                }
                catch (System.Exception ex)
                {
                    // The exception message is wrapped by f_job_armarRespuesta and enclosed in
                    // brackets so the final JArray.Parse sees an array. Only the message, not the
                    // stack trace, reaches the caller.
                    respuesta = "[" + iMWS.f_job_armarRespuesta(null, ex.Message, 0).ToString() + "]";
                    // The failure record keeps more detail than the response: "<Error
                    // text>|message|stack trace".
                    oUtilizacion.s_marcarRespuestaPeticion(idPeticionCatalogoCrearRepuestos, false, samcore.respuesta.Error.ToString() + "|" + ex.Message + "|" + ex.StackTrace);
                }
            }
            else
            {
                // The caller's identity name is embedded in the message, which is available
                // because [Authorize] has already required an authenticated request.
                respuesta = "[" + iMWS.f_job_armarRespuesta(null, "No Existe el usuario " + HttpContext.Current.User.Identity.Name, 0).ToString() + "]";
                // Here the logged text is the already bracketed response, so the record reads
                // "<Error text>|[...]" instead of a message and stack trace.
                oUtilizacion.s_marcarRespuestaPeticion(idPeticionCatalogoCrearRepuestos, false, samcore.respuesta.Error.ToString() + "|" + respuesta);
            }

            // Parses the assembled string into the JArray that Web API serializes back. The error
            // branches build their array text here, while the Catalogo result is the one input
            // whose shape this method does not control.
            return JArray.Parse(respuesta);
        }

        /// <summary>
        /// Handles PUT api/cat/repuesto, the update counterpart of the POST on the same route; only
        /// the HTTP verb selects between them.
        /// </summary>
        [HttpPut]
        [Route("repuesto")]
        public async Task<JArray> f_str_actualizarRepuestos()
        {
            string camposPost = await Request.Content.ReadAsStringAsync();
            string respuesta = "";
            IUtilizacionServicios oUtilizacion = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string strURLPeticion = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario oUsuario = new Usuario();
            int idUsuario = oUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS iMWS = new MiscelaneaWS();
            // Logged under "f_str_actualizarRepuestos". The local id name differs in case from its
            // siblings but plays the same role, tying this record to the mark written in either
            // branch.
            int idPeticionCatalogoactualizarRepuestos = oUtilizacion.f_int_registrarPeticion(idUsuario, "[" + iMWS.GetUserIP() + "] [" + strURLPeticion + "]", "cat", "f_str_actualizarRepuestos", camposPost);

            if (idUsuario > 0)
            {
                try
                {
                    ICatalogo oCatalogo = new Catalogo(oUsuario.f_int_obtenerIdUsuario(), oUsuario.f_str_obtenerEid(), oUsuario.f_str_obtenerUid());
                    // Results from Catalogo.f_str_actualizarRepuestos follow the same rule as
                    // creation: they must be JSON array text, or the final parse throws.
                    respuesta = oCatalogo.f_str_actualizarRepuestos(camposPost);
                    oUtilizacion.s_marcarRespuestaPeticion(idPeticionCatalogoactualizarRepuestos, true, samcore.respuesta.Exito.ToString() + "|" + respuesta);
                }
                catch (System.Exception ex)
                {
                    respuesta = "[" + iMWS.f_job_armarRespuesta(null, ex.Message, 0).ToString() + "]";
                    oUtilizacion.s_marcarRespuestaPeticion(idPeticionCatalogoactualizarRepuestos, false, samcore.respuesta.Error.ToString() + "|" + ex.Message + "|" + ex.StackTrace);
                }
            }
            else
            {
                respuesta = "[" + iMWS.f_job_armarRespuesta(null, "No Existe el usuario " + HttpContext.Current.User.Identity.Name, 0).ToString() + "]";
                oUtilizacion.s_marcarRespuestaPeticion(idPeticionCatalogoactualizarRepuestos, false, samcore.respuesta.Error.ToString() + "|" + respuesta);
            }

            // The client gets the same array shape for success and failure, so callers must
            // inspect the array contents to tell them apart.
            return JArray.Parse(respuesta);
        }

        /// <summary>
        /// Handles POST api/cat/equipo, passing the body to Catalogo.f_str_crearEquipos with the
        /// same record, check, call and mark sequence.
        /// </summary>
        [HttpPost]
        [Route("equipo")]
        public async Task<JArray> f_str_crearEquipos()
        {
            string camposPost = await Request.Content.ReadAsStringAsync();
            string respuesta = "";
            IUtilizacionServicios oUtilizacion = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string strURLPeticion = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario oUsuario = new Usuario();
            int idUsuario = oUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS iMWS = new MiscelaneaWS();
            // Records the request under operation name "f_str_crearEquipos". The IP and URI are
            // captured before the user is known to be valid.
            int idPeticionCatalogoCrearEquipos = oUtilizacion.f_int_registrarPeticion(idUsuario, "[" + iMWS.GetUserIP() + "] [" + strURLPeticion + "]", "cat", "f_str_crearEquipos", camposPost);

            if (idUsuario > 0)
            {
                try
                {
                    ICatalogo oCatalogo = new Catalogo(oUsuario.f_int_obtenerIdUsuario(), oUsuario.f_str_obtenerEid(), oUsuario.f_str_obtenerUid());
                    respuesta = oCatalogo.f_str_crearEquipos(camposPost);
                    oUtilizacion.s_marcarRespuestaPeticion(idPeticionCatalogoCrearEquipos, true, samcore.respuesta.Exito.ToString() + "|" + respuesta);
                }
                catch (System.Exception ex)
                {
                    respuesta = "[" + iMWS.f_job_armarRespuesta(null, ex.Message, 0).ToString() + "]";
                    // A failing Catalogo call still returns a normal response whose array carries
                    // the error message. Because the action returns a JArray, the HTTP status
                    // stays the default success status.
                    oUtilizacion.s_marcarRespuestaPeticion(idPeticionCatalogoCrearEquipos, false, samcore.respuesta.Error.ToString() + "|" + ex.Message + "|" + ex.StackTrace);
                }
            }
            else
            {
                respuesta = "[" + iMWS.f_job_armarRespuesta(null, "No Existe el usuario " + HttpContext.Current.User.Identity.Name, 0).ToString() + "]";
                oUtilizacion.s_marcarRespuestaPeticion(idPeticionCatalogoCrearEquipos, false, samcore.respuesta.Error.ToString() + "|" + respuesta);
            }

            return JArray.Parse(respuesta);
        }

        /// <summary>
        /// Handles PUT api/cat/equipo through Catalogo.f_str_actualizarEquipos.
        /// </summary>
        [HttpPut]
        [Route("equipo")]
        public async Task<JArray> f_str_actualizarEquipos()
        {
            string camposPost = await Request.Content.ReadAsStringAsync();
            string respuesta = "";
            IUtilizacionServicios oUtilizacion = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string strURLPeticion = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario oUsuario = new Usuario();
            int idUsuario = oUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS iMWS = new MiscelaneaWS();
            int idPeticionCatalogoActualizarEquipos = oUtilizacion.f_int_registrarPeticion(idUsuario, "[" + iMWS.GetUserIP() + "] [" + strURLPeticion + "]", "cat", "f_str_actualizarEquipos", camposPost);

            if (idUsuario > 0)
            {
                try
                {
                    // A new Catalogo instance is built for each request, and the controller keeps
                    // no fields of its own, so nothing is stored on the controller between
                    // actions.
                    ICatalogo oCatalogo = new Catalogo(oUsuario.f_int_obtenerIdUsuario(), oUsuario.f_str_obtenerEid(), oUsuario.f_str_obtenerUid());
                    respuesta = oCatalogo.f_str_actualizarEquipos(camposPost);
                    oUtilizacion.s_marcarRespuestaPeticion(idPeticionCatalogoActualizarEquipos, true, samcore.respuesta.Exito.ToString() + "|" + respuesta);
                }
                catch (System.Exception ex)
                {
                    respuesta = "[" + iMWS.f_job_armarRespuesta(null, ex.Message, 0).ToString() + "]";
                    oUtilizacion.s_marcarRespuestaPeticion(idPeticionCatalogoActualizarEquipos, false, samcore.respuesta.Error.ToString() + "|" + ex.Message + "|" + ex.StackTrace);
                }
            }
            else
            {
                respuesta = "[" + iMWS.f_job_armarRespuesta(null, "No Existe el usuario " + HttpContext.Current.User.Identity.Name, 0).ToString() + "]";
                oUtilizacion.s_marcarRespuestaPeticion(idPeticionCatalogoActualizarEquipos, false, samcore.respuesta.Error.ToString() + "|" + respuesta);
            }

            // The parse here is outside every try block, so a malformed Catalogo result surfaces
            // as an unhandled exception, after the request was already marked as a success.
            return JArray.Parse(respuesta);
        }

        /// <summary>
        /// Handles POST api/cat/actividad via Catalogo.f_str_crearActividades.
        /// </summary>
        [HttpPost]
        [Route("actividad")]
        public async Task<JArray> f_str_crearActividades()
        {
            string camposPost = await Request.Content.ReadAsStringAsync();
            string respuesta = "";
            IUtilizacionServicios oUtilizacion = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string strURLPeticion = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario oUsuario = new Usuario();
            // Users whose id is zero or less still produce a request record below before being
            // rejected.
            int idUsuario = oUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS iMWS = new MiscelaneaWS();
            int idPeticionCatalogoCrearActividades = oUtilizacion.f_int_registrarPeticion(idUsuario, "[" + iMWS.GetUserIP() + "] [" + strURLPeticion + "]", "cat", "f_str_crearActividades", camposPost);

            if (idUsuario > 0)
            {
                try
                {
                    ICatalogo oCatalogo = new Catalogo(oUsuario.f_int_obtenerIdUsuario(), oUsuario.f_str_obtenerEid(), oUsuario.f_str_obtenerUid());
                    // The body text reaches Catalogo.f_str_crearActividades exactly as received,
                    // with any validation left to that method.
                    respuesta = oCatalogo.f_str_crearActividades(camposPost);
                    oUtilizacion.s_marcarRespuestaPeticion(idPeticionCatalogoCrearActividades, true, samcore.respuesta.Exito.ToString() + "|" + respuesta);
                }
                catch (System.Exception ex)
                {
                    respuesta = "[" + iMWS.f_job_armarRespuesta(null, ex.Message, 0).ToString() + "]";
                    // The stack trace is kept only in this failure record and is not sent to the
                    // client.
                    oUtilizacion.s_marcarRespuestaPeticion(idPeticionCatalogoCrearActividades, false, samcore.respuesta.Error.ToString() + "|" + ex.Message + "|" + ex.StackTrace);
                }
            }
            else
            {
                respuesta = "[" + iMWS.f_job_armarRespuesta(null, "No Existe el usuario " + HttpContext.Current.User.Identity.Name, 0).ToString() + "]";
                oUtilizacion.s_marcarRespuestaPeticion(idPeticionCatalogoCrearActividades, false, samcore.respuesta.Error.ToString() + "|" + respuesta);
            }

            return JArray.Parse(respuesta);
        }

        /// <summary>
        /// Handles PUT api/cat/actividad via Catalogo.f_str_actualizarActividades.
        /// </summary>
        [HttpPut]
        [Route("actividad")]
        public async Task<JArray> f_str_actualizarActividades()
        {
            string camposPost = await Request.Content.ReadAsStringAsync();
            string respuesta = "";
            IUtilizacionServicios oUtilizacion = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string strURLPeticion = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario oUsuario = new Usuario();
            int idUsuario = oUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS iMWS = new MiscelaneaWS();
            // The operation name "f_str_actualizarActividades" must be edited by hand if the
            // action is renamed, because it is a literal.
            int idPeticionCatalogoActualizarActividades = oUtilizacion.f_int_registrarPeticion(idUsuario, "[" + iMWS.GetUserIP() + "] [" + strURLPeticion + "]", "cat", "f_str_actualizarActividades", camposPost);

            if (idUsuario > 0)
            {
                try
                {
                    ICatalogo oCatalogo = new Catalogo(oUsuario.f_int_obtenerIdUsuario(), oUsuario.f_str_obtenerEid(), oUsuario.f_str_obtenerUid());
                    respuesta = oCatalogo.f_str_actualizarActividades(camposPost);
                    oUtilizacion.s_marcarRespuestaPeticion(idPeticionCatalogoActualizarActividades, true, samcore.respuesta.Exito.ToString() + "|" + respuesta);
                }
                catch (System.Exception ex)
                {
                    respuesta = "[" + iMWS.f_job_armarRespuesta(null, ex.Message, 0).ToString() + "]";
                    oUtilizacion.s_marcarRespuestaPeticion(idPeticionCatalogoActualizarActividades, false, samcore.respuesta.Error.ToString() + "|" + ex.Message + "|" + ex.StackTrace);
                }
            }
            else
            {
                // Same unknown-user message as every action, so the route involved can only be
                // read from the URI stored in the request record.
                respuesta = "[" + iMWS.f_job_armarRespuesta(null, "No Existe el usuario " + HttpContext.Current.User.Identity.Name, 0).ToString() + "]";
                oUtilizacion.s_marcarRespuestaPeticion(idPeticionCatalogoActualizarActividades, false, samcore.respuesta.Error.ToString() + "|" + respuesta);
            }

            return JArray.Parse(respuesta);
        }

        /// <summary>
        /// Handles POST api/cat/tempario, passing the body to Catalogo.f_str_crearTemparios.
        /// </summary>
        [HttpPost]
        [Route("tempario")]
        public async Task<JArray> f_str_crearTemparios()
        {
            string camposPost = await Request.Content.ReadAsStringAsync();
            string respuesta = "";
            IUtilizacionServicios oUtilizacion = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string strURLPeticion = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario oUsuario = new Usuario();
            int idUsuario = oUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS iMWS = new MiscelaneaWS();
            // Records the call under module "cat" and operation "f_str_crearTemparios", with the
            // body stored as the request data.
            int idPeticionCatalogoCrearTemparios = oUtilizacion.f_int_registrarPeticion(idUsuario, "[" + iMWS.GetUserIP() + "] [" + strURLPeticion + "]", "cat", "f_str_crearTemparios", camposPost);

            if (idUsuario > 0)
            {
                try
                {
                    ICatalogo oCatalogo = new Catalogo(oUsuario.f_int_obtenerIdUsuario(), oUsuario.f_str_obtenerEid(), oUsuario.f_str_obtenerUid());
                    respuesta = oCatalogo.f_str_crearTemparios(camposPost);
                    // The success mark stores the full Catalogo response after the Exito text, so
                    // large responses are recorded in full.
                    oUtilizacion.s_marcarRespuestaPeticion(idPeticionCatalogoCrearTemparios, true, samcore.respuesta.Exito.ToString() + "|" + respuesta);
                }
                catch (System.Exception ex)
                {
                    respuesta = "[" + iMWS.f_job_armarRespuesta(null, ex.Message, 0).ToString() + "]";
                    oUtilizacion.s_marcarRespuestaPeticion(idPeticionCatalogoCrearTemparios, false, samcore.respuesta.Error.ToString() + "|" + ex.Message + "|" + ex.StackTrace);
                }
            }
            else
            {
                respuesta = "[" + iMWS.f_job_armarRespuesta(null, "No Existe el usuario " + HttpContext.Current.User.Identity.Name, 0).ToString() + "]";
                oUtilizacion.s_marcarRespuestaPeticion(idPeticionCatalogoCrearTemparios, false, samcore.respuesta.Error.ToString() + "|" + respuesta);
            }

            return JArray.Parse(respuesta);
        }

        /// <summary>
        /// Handles PUT api/cat/tempario through Catalogo.f_str_actualizarTemparios.
        /// </summary>
        [HttpPut]
        [Route("tempario")]
        public async Task<JArray> f_str_actualizarTemparios()
        {
            string camposPost = await Request.Content.ReadAsStringAsync();
            string respuesta = "";
            IUtilizacionServicios oUtilizacion = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string strURLPeticion = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario oUsuario = new Usuario();
            int idUsuario = oUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS iMWS = new MiscelaneaWS();
            int idPeticionCatalogoActualizarTemparios = oUtilizacion.f_int_registrarPeticion(idUsuario, "[" + iMWS.GetUserIP() + "] [" + strURLPeticion + "]", "cat", "f_str_actualizarTemparios", camposPost);

            if (idUsuario > 0)
            {
                try
                {
                    ICatalogo oCatalogo = new Catalogo(oUsuario.f_int_obtenerIdUsuario(), oUsuario.f_str_obtenerEid(), oUsuario.f_str_obtenerUid());
                    // As in the other update actions, the Catalogo result must be JSON array text
                    // for the final JArray.Parse to succeed.
                    respuesta = oCatalogo.f_str_actualizarTemparios(camposPost);
                    oUtilizacion.s_marcarRespuestaPeticion(idPeticionCatalogoActualizarTemparios, true, samcore.respuesta.Exito.ToString() + "|" + respuesta);
                }
                catch (System.Exception ex)
                {
                    respuesta = "[" + iMWS.f_job_armarRespuesta(null, ex.Message, 0).ToString() + "]";
                    oUtilizacion.s_marcarRespuestaPeticion(idPeticionCatalogoActualizarTemparios, false, samcore.respuesta.Error.ToString() + "|" + ex.Message + "|" + ex.StackTrace);
                }
            }
            else
            {
                respuesta = "[" + iMWS.f_job_armarRespuesta(null, "No Existe el usuario " + HttpContext.Current.User.Identity.Name, 0).ToString() + "]";
                oUtilizacion.s_marcarRespuestaPeticion(idPeticionCatalogoActualizarTemparios, false, samcore.respuesta.Error.ToString() + "|" + respuesta);
            }

            return JArray.Parse(respuesta);
        }

        /// <summary>
        /// Handles POST api/cat/producto via Catalogo.f_str_crearProductos.
        /// </summary>
        [HttpPost]
        [Route("producto")]
        public async Task<JArray> f_str_crearProductos()
        {
            string camposPost = await Request.Content.ReadAsStringAsync();
            string respuesta = "";
            IUtilizacionServicios oUtilizacion = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string strURLPeticion = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario oUsuario = new Usuario();
            int idUsuario = oUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS iMWS = new MiscelaneaWS();
            // The request is registered before authorization by user id, so this record exists
            // even when the call is rejected below.
            int idPeticionCatalogoCrearProductos = oUtilizacion.f_int_registrarPeticion(idUsuario, "[" + iMWS.GetUserIP() + "] [" + strURLPeticion + "]", "cat", "f_str_crearProductos", camposPost);

            if (idUsuario > 0)
            {
                try
                {
                    ICatalogo oCatalogo = new Catalogo(oUsuario.f_int_obtenerIdUsuario(), oUsuario.f_str_obtenerEid(), oUsuario.f_str_obtenerUid());
                    respuesta = oCatalogo.f_str_crearProductos(camposPost);
                    oUtilizacion.s_marcarRespuestaPeticion(idPeticionCatalogoCrearProductos, true, samcore.respuesta.Exito.ToString() + "|" + respuesta);
                }
                catch (System.Exception ex)
                {
                    respuesta = "[" + iMWS.f_job_armarRespuesta(null, ex.Message, 0).ToString() + "]";
                    // The failure mark passes false with "<Error text>|message|stack trace",
                    // matching the format used by every other action.
                    oUtilizacion.s_marcarRespuestaPeticion(idPeticionCatalogoCrearProductos, false, samcore.respuesta.Error.ToString() + "|" + ex.Message + "|" + ex.StackTrace);
                }
            }
            else
            {
                respuesta = "[" + iMWS.f_job_armarRespuesta(null, "No Existe el usuario " + HttpContext.Current.User.Identity.Name, 0).ToString() + "]";
                oUtilizacion.s_marcarRespuestaPeticion(idPeticionCatalogoCrearProductos, false, samcore.respuesta.Error.ToString() + "|" + respuesta);
            }

            return JArray.Parse(respuesta);
        }

        /// <summary>
        /// Handles PUT api/cat/producto via Catalogo.f_str_actualizarProductos.
        /// </summary>
        [HttpPut]
        [Route("producto")]
        public async Task<JArray> f_str_actualizarProductos()
        {
            string camposPost = await Request.Content.ReadAsStringAsync();
            string respuesta = "";
            IUtilizacionServicios oUtilizacion = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string strURLPeticion = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario oUsuario = new Usuario();
            int idUsuario = oUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS iMWS = new MiscelaneaWS();
            int idPeticionCatalogoActualizarProductos = oUtilizacion.f_int_registrarPeticion(idUsuario, "[" + iMWS.GetUserIP() + "] [" + strURLPeticion + "]", "cat", "f_str_actualizarProductos", camposPost);

            if (idUsuario > 0)
            {
                try
                {
                    ICatalogo oCatalogo = new Catalogo(oUsuario.f_int_obtenerIdUsuario(), oUsuario.f_str_obtenerEid(), oUsuario.f_str_obtenerUid());
                    // Whatever Catalogo.f_str_actualizarProductos returns is both logged and sent
                    // back, so the record and the response carry the same text.
                    respuesta = oCatalogo.f_str_actualizarProductos(camposPost);
                    oUtilizacion.s_marcarRespuestaPeticion(idPeticionCatalogoActualizarProductos, true, samcore.respuesta.Exito.ToString() + "|" + respuesta);
                }
                catch (System.Exception ex)
                {
                    respuesta = "[" + iMWS.f_job_armarRespuesta(null, ex.Message, 0).ToString() + "]";
                    oUtilizacion.s_marcarRespuestaPeticion(idPeticionCatalogoActualizarProductos, false, samcore.respuesta.Error.ToString() + "|" + ex.Message + "|" + ex.StackTrace);
                }
            }
            else
            {
                respuesta = "[" + iMWS.f_job_armarRespuesta(null, "No Existe el usuario " + HttpContext.Current.User.Identity.Name, 0).ToString() + "]";
                oUtilizacion.s_marcarRespuestaPeticion(idPeticionCatalogoActualizarProductos, false, samcore.respuesta.Error.ToString() + "|" + respuesta);
            }

            return JArray.Parse(respuesta);
        }

        /// <summary>
        /// Handles POST api/cat/otro, passing the body to Catalogo.f_str_crearOtros.
        /// </summary>
        [HttpPost]
        [Route("otro")]
        public async Task<JArray> f_str_crearOtros()
        {
            string camposPost = await Request.Content.ReadAsStringAsync();
            string respuesta = "";
            IUtilizacionServicios oUtilizacion = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string strURLPeticion = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario oUsuario = new Usuario();
            int idUsuario = oUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS iMWS = new MiscelaneaWS();
            // Logged under "f_str_crearOtros" with the caller IP and URI in the bracketed origin
            // text.
            int idPeticionCatalogoCrearOtros = oUtilizacion.f_int_registrarPeticion(idUsuario, "[" + iMWS.GetUserIP() + "] [" + strURLPeticion + "]", "cat", "f_str_crearOtros", camposPost);

            if (idUsuario > 0)
            {
                try
                {
                    ICatalogo oCatalogo = new Catalogo(oUsuario.f_int_obtenerIdUsuario(), oUsuario.f_str_obtenerEid(), oUsuario.f_str_obtenerUid());
                    respuesta = oCatalogo.f_str_crearOtros(camposPost);
                    oUtilizacion.s_marcarRespuestaPeticion(idPeticionCatalogoCrearOtros, true, samcore.respuesta.Exito.ToString() + "|" + respuesta);
                }
                catch (System.Exception ex)
                {
                    respuesta = "[" + iMWS.f_job_armarRespuesta(null, ex.Message, 0).ToString() + "]";
                    oUtilizacion.s_marcarRespuestaPeticion(idPeticionCatalogoCrearOtros, false, samcore.respuesta.Error.ToString() + "|" + ex.Message + "|" + ex.StackTrace);
                }
            }
            else
            {
                respuesta = "[" + iMWS.f_job_armarRespuesta(null, "No Existe el usuario " + HttpContext.Current.User.Identity.Name, 0).ToString() + "]";
                oUtilizacion.s_marcarRespuestaPeticion(idPeticionCatalogoCrearOtros, false, samcore.respuesta.Error.ToString() + "|" + respuesta);
            }

            return JArray.Parse(respuesta);
        }

        /// <summary>
        /// Handles PUT api/cat/otro through Catalogo.f_str_actualizarOtros.
        /// </summary>
        [HttpPut]
        [Route("otro")]
        public async Task<JArray> f_str_actualizarOtros()
        {
            string camposPost = await Request.Content.ReadAsStringAsync();
            string respuesta = "";
            IUtilizacionServicios oUtilizacion = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string strURLPeticion = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario oUsuario = new Usuario();
            int idUsuario = oUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS iMWS = new MiscelaneaWS();
            int idPeticionCatalogoActualizarOtros = oUtilizacion.f_int_registrarPeticion(idUsuario, "[" + iMWS.GetUserIP() + "] [" + strURLPeticion + "]", "cat", "f_str_actualizarOtros", camposPost);

            if (idUsuario > 0)
            {
                try
                {
                    ICatalogo oCatalogo = new Catalogo(oUsuario.f_int_obtenerIdUsuario(), oUsuario.f_str_obtenerEid(), oUsuario.f_str_obtenerUid());
                    // The call result and the success mark run in that order so the mark can
                    // include the response text.
                    respuesta = oCatalogo.f_str_actualizarOtros(camposPost);
                    oUtilizacion.s_marcarRespuestaPeticion(idPeticionCatalogoActualizarOtros, true, samcore.respuesta.Exito.ToString() + "|" + respuesta);
                }
                catch (System.Exception ex)
                {
                    respuesta = "[" + iMWS.f_job_armarRespuesta(null, ex.Message, 0).ToString() + "]";
                    oUtilizacion.s_marcarRespuestaPeticion(idPeticionCatalogoActualizarOtros, false, samcore.respuesta.Error.ToString() + "|" + ex.Message + "|" + ex.StackTrace);
                }
            }
            else
            {
                respuesta = "[" + iMWS.f_job_armarRespuesta(null, "No Existe el usuario " + HttpContext.Current.User.Identity.Name, 0).ToString() + "]";
                oUtilizacion.s_marcarRespuestaPeticion(idPeticionCatalogoActualizarOtros, false, samcore.respuesta.Error.ToString() + "|" + respuesta);
            }

            return JArray.Parse(respuesta);
        }

        /// <summary>
        /// Handles PUT api/cat/inventario. Unlike the catalog routes, this route has no POST, and
        /// the body goes to Catalogo.f_str_agregarInventario.
        /// </summary>
        [HttpPut]
        [Route("inventario")]
        public async Task<JArray> f_str_agregarInventario()
        {
            string camposPost = await Request.Content.ReadAsStringAsync();
            string respuesta = "";
            IUtilizacionServicios oUtilizacion = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string strURLPeticion = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario oUsuario = new Usuario();
            int idUsuario = oUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS iMWS = new MiscelaneaWS();
            // The record id variable drops the Catalogo prefix used elsewhere, but the module is
            // still logged as "cat", the same as every other action here.
            int idPeticionAgregarInventario = oUtilizacion.f_int_registrarPeticion(idUsuario, "[" + iMWS.GetUserIP() + "] [" + strURLPeticion + "]", "cat", "f_str_agregarInventario", camposPost);

            if (idUsuario > 0)
            {
                try
                {
                    ICatalogo oCatalogo = new Catalogo(oUsuario.f_int_obtenerIdUsuario(), oUsuario.f_str_obtenerEid(), oUsuario.f_str_obtenerUid());
                    // The inventory operation gets the same raw body and the same user-derived
                    // Catalogo as the catalog actions.
                    respuesta = oCatalogo.f_str_agregarInventario(camposPost);
                    oUtilizacion.s_marcarRespuestaPeticion(idPeticionAgregarInventario, true, samcore.respuesta.Exito.ToString() + "|" + respuesta);
                }
                catch (System.Exception ex)
                {
                    respuesta = "[" + iMWS.f_job_armarRespuesta(null, ex.Message, 0).ToString() + "]";
                    oUtilizacion.s_marcarRespuestaPeticion(idPeticionAgregarInventario, false, samcore.respuesta.Error.ToString() + "|" + ex.Message + "|" + ex.StackTrace);
                }
            }
            else
            {
                respuesta = "[" + iMWS.f_job_armarRespuesta(null, "No Existe el usuario " + HttpContext.Current.User.Identity.Name, 0).ToString() + "]";
                oUtilizacion.s_marcarRespuestaPeticion(idPeticionAgregarInventario, false, samcore.respuesta.Error.ToString() + "|" + respuesta);
            }

            // The same JSON-array requirement applies here, so the inventory result must also be
            // array text for the parse to succeed.
            return JArray.Parse(respuesta);
        }
    }
}
