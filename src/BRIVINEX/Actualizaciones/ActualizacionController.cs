/*
 * Exposes an anonymous GET endpoint that checks a client's version string and answers with JSON.
 * Each call is first registered with the samcore usage service, tagged with the caller's IP and
 * the full request URL. The check itself is handed to Actualizacion. Its outcome is then recorded
 * against the same request id: success with the answer text, or error with the message and stack
 * trace. On failure the reply is built from the exception message by
 * MiscelaneaWS.f_job_armarRespuesta, so callers get JSON either way.
 */
namespace BRIVINEX.Actualizaciones
{
    using global::Controllers.Actualizaciones;
    using global::Controllers.Miscelanea;
    using global::Controllers.Seguridad;
    using Newtonsoft.Json.Linq;
    using System;
    using System.CodeDom.Compiler;
    using System.Web;
    using System.Web.Compilation;
    using System.Web.Http;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;

    [RoutePrefix("api/actualizacion")]
    [AllowAnonymous]
    public class ActualizacionController : ApiController
    {
        [HttpGet]
        [Route("validarVersion/{licencia_version}")]
        public JObject f_str_validarVersion(string licencia_version)
        {
            string l_str_respuesta;
            samcore.IUtilizacionServicios l_samcore_IUtilizacionServicios = samcore.FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string l_str_url = HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario l_Controllers_Seguridad_IUsuario = new Usuario();
            // The user id is fixed at 1 for every call and is used both on the request record and
            // for Actualizacion.
            int l_int_idUsuario = 1;
            IMiscelaneaWS l_sistema_IMiscelaneaWS_miscelaneaWS = new MiscelaneaWS();
            // Registration happens before the try so that the returned id can mark either outcome.
            int l_int_idPeticion = l_samcore_IUtilizacionServicios.f_int_registrarPeticion(l_int_idUsuario,
                  "[" + l_sistema_IMiscelaneaWS_miscelaneaWS.GetUserIP() + "] [" + l_str_url +  "]",
                  "act", "f_str_validarVersion", licencia_version);
            try
            {
                IActualizacion actualizacion = new Actualizacion(l_int_idUsuario, "01", l_Controllers_Seguridad_IUsuario.f_str_obtenerUid());
                l_str_respuesta = actualizacion.f_str_validarVersion(licencia_version);

                l_samcore_IUtilizacionServicios.s_marcarRespuestaPeticion(l_int_idPeticion, true,
                samcore.respuesta.Ok.ToString() + "|" +
                l_str_respuesta
                );
            }
            catch (Exception ex)
            {
                l_str_respuesta = l_sistema_IMiscelaneaWS_miscelaneaWS.f_job_armarRespuesta(null,
                                                 ex.Message, 0).ToString();
                l_samcore_IUtilizacionServicios.s_marcarRespuestaPeticion(l_int_idPeticion, false,
                    samcore.respuesta.Error.ToString() + "|" +
                    ex.Message + "|" + ex.StackTrace
                    );

            }
            // Both branches leave a JSON string here. If that text is not a JSON object, Parse
            // throws outside the try, and the request keeps the outcome already recorded.
            return JObject.Parse(l_str_respuesta);
        }
    }
}
